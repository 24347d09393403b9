/*
 * Ends the editing of a function id. A known function with parameters leaves edit mode, hides
 * autocomplete and gets its initial parameters set. When its metadata names a provider service,
 * that service also fetches parameter metadata. An unknown id, or a function without parameters,
 * instead stops the pipeline and plays a beep, without leaving edit mode.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Services.DynamicParameter;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class TerminateFunctionIdEdit : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("TerminateFunctionIdEdit");

            // overriding the existing override context since it messes up things important to this logic
            if (context.FunctionToken != null)
            {
                IFunctionMetadata metadata;

                if (this.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out metadata, false))
                {
                    if (!metadata.Parameters.Any())
                    {
                        context.StopPipeline();
                        base.EventAggregator.GetEvent<SoundEvent>().Publish(SoundEventEnum.Beep);

                        return;
                    }

                    context.UnEditAll();

                    context.AutocompleteActions.Add(new AutocompleteViewModelAction
                    {
                        Action = AutocompleteViewModelActionEnum.ShowInactive
                    });
                    Helper.SetInitialParameters(context);

                    if (!String.IsNullOrWhiteSpace(metadata.OptionalParameterProviderServiceName))
                    {
                        // The provider is resolved from the container by the name given in the
                        // metadata. Unlike in TerminateEdit, it is passed no edited value.
                        Container.Resolve<IDynamicParameterService>(metadata.OptionalParameterProviderServiceName).GetParameterMetadata(metadata, null);
                    }
                }
                else
                {
                    context.StopPipeline();
                    base.EventAggregator.GetEvent<SoundEvent>().Publish(SoundEventEnum.Beep);
                }
            }
            else
            {
                // A missing function token is only logged as an error, and nothing else happens.
                Logger.GetLogger(this).Error("SelectFunctionId: context.FunctionToken is null");
            }
        }
    }
}
