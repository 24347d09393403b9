/*
 * Turns a ShowHelp user action into one ShowHelp view-model action whose Text is a help id. The
 * action's Freight is tried first as a help id string, then as a map from function flavor to help
 * id. When neither form yields an id, the default constant is used.
 */
using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;


namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ShowHelp : BaseUserActionProcessor
    {
        /// <summary>
        /// Fallback help id, sent when Freight yields no usable id.
        /// </summary>
        public const string SHOW_FUNCTION_BUILDER_HELP_BBHELPID = "1873568";

        public override void UpdateContext(IUserActionContext context)
        {
            // Process.
            LogAndDebugWrite("ShowHelp");

            try
            {
                // Contextualized help.
                string helpId = context.UserActionData.Freight as string;
                // A whitespace-only string counts as absent. A Freight that is not a string also
                // gives null here, so the flavor map is tried next.
                if (null != helpId && !string.IsNullOrWhiteSpace(helpId))
                {
                    context.ViewModelActions.Add(new FunctionBuilderViewModelAction() { Action = ViewModelActionEnum.ShowHelp, Text = helpId});
                    return;
                }

                // Check for function flavors. This assumes the function id launched
                // this request.
                var functionFlavorToHelpIds = context.UserActionData.Freight as Dictionary<FunctionFlavorEnum, string>;                
                // Both tokens are required: the function token supplies the metadata id and the
                // edit token supplies the function data. If either is null, the default id is
                // used.
                if (null != functionFlavorToHelpIds &&
                    null != context.FunctionToken &&
                    null != context.EditToken)
                {
                    var functionData = MetadataHelper.GetFunctionData(context.EditToken);
                    IFunctionMetadata ifmd;
                    if (MetadataHelper.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionId, out ifmd, false) && null != functionData)
                    {
                        // The analyzer is resolved from the container using the function metadata
                        // id as the registration name.
                        var fs = Container.Resolve<IFunctionFlavorAnalyzer>(ifmd.Id);
                        if (null != fs)
                        {
                            var fd = fs.GetFunctionFlavor(ifmd, functionData);
                            // A flavor that is not in the map logs a warning below and falls
                            // through to the default help id.
                            if (functionFlavorToHelpIds.TryGetValue(fd, out helpId))
                            {
                                context.ViewModelActions.Add(new FunctionBuilderViewModelAction() { Action = ViewModelActionEnum.ShowHelp, Text = helpId });
                                return;
                            }
                            Logger.GetLogger(this).Warn(string.Format("ShowHelp failed to get help id for FunctionFlavor {0}", fd));
                        }
                    }
                }

                // Default to the Function Builder Help page
                context.ViewModelActions.Add(new FunctionBuilderViewModelAction() { Action = ViewModelActionEnum.ShowHelp, Text = ShowHelp.SHOW_FUNCTION_BUILDER_HELP_BBHELPID });

            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so no help action is added on failure.
                Logger.GetLogger(this).ErrorException("Error in ShowHelp", ex);
            }
        }
    }
}
