/*
 * Picks, from the selected and edited tokens in a context, the registration name of the
 * IHintProcessor that should write the hint, then resolves that processor from the Unity container
 * by name. GenerateHint looks up function metadata through MetadataHelper using the function ID
 * token's text. It stores that metadata and any matching parameter metadata on the context, fixes
 * up ParameterToken and IsTextMode, and then calls the processor's UpdateContext with the same
 * context. Container, Logger and MetadataHelper are injected by Unity as properties and must be
 * set before GenerateHint runs.
 */
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;
using System;
using System.Diagnostics;

namespace Talrotro.FunctionBuilder.UI.Hintage
{
    public class HintManager : IHintManager
    {
        /// <summary>
        /// These are Unity registration names passed to Container.Resolve, so each must match a
        /// named IHintProcessor registration.
        /// </summary>
        public const string NameOfFunctionIdProcessor = "FunctionIdHintProcessor";
        public const string NameOfKnownParameterIdProcessor = "KnownParameterHintProcessor";
        public const string NameOfOptionalParameterIdProcessor = "OptionalParameterIdHintProcessor";
        public const string NameOfOptionalParameterProcessor = "OptionalParameterHintProcessor";
        public const string NameOfTextBlockProcessor = "TextBlockHintProcessor";

        #region Dependencies

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFbLogger Logger { get; set; }

        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        #endregion

        /// <summary>
        /// Does nothing when neither a function token nor a text block is present. The first rule
        /// to match wins: text block, then known parameter, then optional parameter, then function ID.
        /// </summary>
        public void GenerateHint(IFunctionBuilderViewModelContext context)
        {
            // A text block stands beside the functions, so it has no function token.
            if (context.FunctionToken != null || context.SelectedToken is IFbTextBlockTokenViewModel)
            {
                // Stays null until one rule picks a processor. Every later rule checks it is still
                // blank, which is how an earlier rule takes precedence.
                string customTokenProcessorName = null;

                // This is null unless the function name itself is selected. It is used by both the
                // known-function and unknown-function branches below.
                var functionIdToken = context.SelectedToken as IFbFunctionIdTokenViewModel;

                //// Hint for cell without function, e.g., "Here you may directly include free text and cell references."  
                if (context.SelectedToken is IFbTextBlockTokenViewModel)
                {
                    customTokenProcessorName = NameOfTextBlockProcessor;
                }

                IFunctionMetadata functionMetadata;
                // The blank-name check must come first. With a text block selected, FunctionToken
                // may be null, and this short-circuit keeps FunctionToken.FunctionIdToken from
                // being read.
                if (string.IsNullOrWhiteSpace(customTokenProcessorName) &&
                    MetadataHelper.Metadata.TryGetFunctionMetadata(context.FunctionToken.FunctionIdToken.Text, out functionMetadata, false))
                {
                    context.FunctionMetadata = functionMetadata;

                    var parameterIdToken = context.SelectedToken as IFbParameterIdTokenViewModel;
                    var parameterValueToken = context.SelectedToken as IFbParameterValueTokenViewModel;
                    if (parameterValueToken != null)
                    {
                        // When a value is selected, its parent parameter replaces whatever
                        // ParameterToken the context already held.
                        context.ParameterToken = parameterValueToken.Parent as IFbParameterTokenViewModel;
                    }
                    else if (context.ParameterToken != null)
                    {
                        // Otherwise the context's existing ParameterToken supplies the value token
                        // used below for IsTextMode.
                        parameterValueToken = context.ParameterToken.FirstValue;
                    }

                    if (context.ParameterToken != null)
                    {
                        IParameterMetadata parameterMetadata;

                        //// Known Parameter
                        if (!string.IsNullOrWhiteSpace(context.ParameterToken.ParameterId) &&
                            functionMetadata.TryGetParameterMetadata(context.ParameterToken.ParameterId, out parameterMetadata, false))
                        {
                            context.ParameterMetadata = parameterMetadata;
                            // A processor name in the parameter's own metadata wins. Without one,
                            // the generic known-parameter processor is used.
                            customTokenProcessorName = parameterMetadata.HintProcessorName ?? NameOfKnownParameterIdProcessor;
                        }

                        //// Overridden param or empty new parameter name after a comma
                        if (string.IsNullOrWhiteSpace(customTokenProcessorName))
                        {
                            // If the name is being edited rather than the value, the ID wording is
                            // used.
                            if (context.EditToken is IFbParameterIdTokenViewModel)
                            {
                                customTokenProcessorName = NameOfOptionalParameterIdProcessor;
                            }
                            else
                            {
                                customTokenProcessorName = NameOfOptionalParameterProcessor;
                            }
                        }
                    }

                    //// Function ID without parameter
                    if (string.IsNullOrWhiteSpace(customTokenProcessorName) && functionIdToken != null)
                    {
                        customTokenProcessorName = NameOfFunctionIdProcessor;
                    }

                    if (parameterIdToken != null)
                    {
                        // Text mode is the inverse of the literal flag. A token with
                        // IsValueLiteral true gives IsTextMode false.
                        context.IsTextMode = !parameterIdToken.IsValueLiteral;
                    }
                    else
                    {
                        if (context.ParameterToken != null && parameterValueToken == null)
                        {
                            parameterValueToken = context.ParameterToken.FirstValue;
                        }
                        if (parameterValueToken != null)
                        {
                            context.IsTextMode = !parameterValueToken.IsValueLiteral;
                        }
                    }
                }
                else if (functionIdToken != null)
                {
                    customTokenProcessorName = NameOfFunctionIdProcessor;
                }

                if (!string.IsNullOrWhiteSpace(customTokenProcessorName))
                {
                    IHintProcessor proc = null;
                    try
                    {
                        // If resolution fails, the error is logged and the method returns, leaving
                        // HintText as it was.
                        proc = Container.Resolve<IHintProcessor>(customTokenProcessorName);
                    }
                    catch (Exception es)
                    {
                        Logger.GetLogger(this).ErrorException($"Can't resolve CustomTokenProcessorName {customTokenProcessorName}", es);
                        return;
                    }
                    if (proc != null)
                    {
                        string s = $"============== GenerateHint context: IsAcListVisible={context.IsAcListVisible}, IsAcListItemSelected={context.IsAcListItemSelected}";
                        Debug.WriteLine(s);
                        // The processor writes HintText into this same context object, so the
                        // caller reads the result from the context.
                        proc.UpdateContext(context);
                    }
                }
            }
        }
    }
}
