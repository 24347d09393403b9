/*
 * Ends the editing of the current token. With a function in context, an assigned multi-value
 * parameter is trimmed to its last literal value. Unless the action was Enter, Ok or Click, the
 * pipeline is then redirected to edit or create the following sibling. In every other function
 * case all tokens leave edit mode, and dynamic parameter metadata may be fetched for the edited
 * text. In both function branches, autocomplete is set inactive unless it already is. A text block
 * edit without a function only ends editing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Helpers;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.Model.Parsers.Interfaces;
using Talrotro.FunctionBuilder.Services.DynamicParameter;
using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.Util;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1513:ClosingCurlyBracketMustBeFollowedByBlankLine", Justification = "Exceptional braces followed by ternary operators is more readable than combining operators on one line")]
    public class TerminateEdit : BaseUserActionProcessor
    {
        /// <summary>
        /// Used together with FunctionDataResolverService only to resolve edit text starting with
        /// "$" in ResolveExternalValue.
        /// </summary>
        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }
        [Dependency]
        public IFunctionDataResolverService FunctionDataResolverService { get; set; }
        [Dependency]
        public IDynamicParameterService DynamicParameterService { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("TerminateEdit");

            // overriding the existing override context since it messes up things important to this logic
            if (context.FunctionToken != null)
            {
                #region Handle Multivalues

                if (context.ParameterToken != null && !context.ParameterToken.IsUnassigned && context.ParameterToken.IsSupportsMultiValue)
                {
                    // All parameter value tokens under the parameter are collected, and the last
                    // literal one is kept. Every other value token, literal or not, goes into
                    // remainingLiterals, since Except drops only the token equal to lastLiteral.
                    List<IFbParameterValueToken> pvtList = context.ParameterToken.GetAllSubTokens().OfType<IFbParameterValueToken>().ToList<IFbParameterValueToken>();
                    IFbParameterValueToken lastLiteral = pvtList.LastOrDefault(pvt => pvt.IsValueLiteral == true);
                    List<IFbParameterValueToken> remainingLiterals = pvtList.Except<IFbParameterValueToken>(pvtList.Where(pvt => pvt == lastLiteral)).ToList<IFbParameterValueToken>();
                    // With no literal value, nothing is removed and the pipeline is left
                    // unchanged.
                    if (lastLiteral != null)
                    {
                        remainingLiterals.ForEach(pvt => context.ParameterToken.Remove(pvt));

                        // Enter, Ok and Click let the pipeline continue as queued. Any other
                        // action drops the rest of the pipeline and queues only the step that
                        // edits or creates the following sibling.
                        if (!new UserActionEnum[] { UserActionEnum.Enter, UserActionEnum.Ok, UserActionEnum.Click }.Contains(context.UserActionData.UserAction))
                        {
                            context.ActionPipeline.ClearPipeline();
                            context.ActionPipeline.Enqueue(UserInputFunctionEnum.EditOrCreateFollowingSibling);
                        }
                    }
                }

                #endregion

                else
                {
                    // Reached when there is no parameter, when it is unassigned, or when it takes
                    // a single value. All edit state and pending autocomplete actions are cleared
                    // first.
                    context.UnEditAll();
                    context.AutocompleteActions.Clear();
                    IFunctionMetadata functionMetadata;
                    IParameterMetadata parameterMetadata;
                    // Dynamic parameter metadata is fetched only when there is a parameter, its
                    // metadata is found and it names a provider service.
                    if (context.ParameterToken != null && this.Metadata.TryGetMetadata(context.FunctionToken.OverloadedFunctionIdOrFunctionId, context.ParameterToken.ParameterId, out functionMetadata, out parameterMetadata, false) && !String.IsNullOrWhiteSpace(parameterMetadata.OptionalParameterProviderServiceName))
                    {
                        // The function metadata is passed together with the edit text, which first
                        // goes through ResolveExternalValue.
                        DynamicParameterService.GetParameterMetadata(functionMetadata, ResolveExternalValue(context.EditToken));
                    }
                }
                // Applies after both branches above: autocomplete is told to show inactive only
                // when it is not already inactive.
                if (context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcInactive)
                {
                    context.AutocompleteActions.Add(new AutocompleteViewModelAction
                    {
                        Action = AutocompleteViewModelActionEnum.ShowInactive
                    });
                }

            }
            else if (context.UserInputMode == UserInputModeEnum.EditTextBlock)
            {
                // Editing a text block outside any function only ends editing; autocomplete is not
                // switched to inactive here.
                context.UnEditAll();
                context.AutocompleteActions.Clear();
            }
            else
            {
                // Any other mode without a function token is only logged as a warning.
                Logger.GetLogger(this).Warn("SelectFunctionId: context.FunctionToken is null");
            }
        }

        /// <summary>
        /// Text that does not start with "$" is returned unchanged, so "ABC" gives "ABC".
        /// Otherwise, function data is built from the edit token and its external values are
        /// resolved. The result is the first external value of the first value of its first
        /// parameter.
        /// </summary>
        private string ResolveExternalValue(IFbTextToken editToken)
        {
            if (!editToken.Text.StartsWith("$"))
            {
                return editToken.Text;
            }
            var functionData = MetadataHelper.GetFunctionData(editToken);
            FunctionDataResolverService.ResolveExternalValues(functionData);
            return functionData.Parameters.Values.ToArray()[0].Values.ToArray()[0].ExternalValue[0];
        }
    }
}
