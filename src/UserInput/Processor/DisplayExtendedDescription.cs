/*
 * Forwards an extended description to the autocomplete view, but only while the parameter being
 * edited still draws its values from the screener criteria async service. The description arrives
 * as the action's freight, in the same (id, text) tuple shape that GetExtendedDescription
 * publishes; any other freight is ignored.
 */
using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class DisplayExtendedDescription : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("DisplayExtendedDescription");

            var editParameterToken = context.EditToken.SeekUp<IFbParameterToken>();
            var extendedDescriptionTuple = context.UserActionData.Freight as Tuple<int,string>;

            IFunctionMetadata functionMetadata;
            IParameterMetadata parameterMetadata;
            // All checks must pass: an enclosing parameter with an id, tuple freight, metadata
            // found for the function and parameter, and the screener criteria provider named for
            // that parameter. If any check fails, the description is dropped.
            if (editParameterToken != null &&
                editParameterToken.ParameterId != null &&
                extendedDescriptionTuple != null &&
                MetadataHelper.Metadata.TryGetMetadata(editParameterToken.Function.FunctionId,
                                                       editParameterToken.ParameterId, out functionMetadata,
                                                       out parameterMetadata, false) &&
                parameterMetadata.AsyncValuesServiceProviderName ==
                SetProviderServices.ScreenerCriteriaAsyncService.ToString())
            {
                // The tuple is passed through unchanged as the autocomplete action's freight.
                context.AutocompleteActions.Add(new AutocompleteViewModelAction
                                                    {
                                                        Action = AutocompleteViewModelActionEnum.ShowExtendedDescription,
                                                        Freight = extendedDescriptionTuple,
                                                    });

                LogAndDebugWrite("DisplayExtendedDescription - forwarded to AC");
            }

        }
    }
}
