/*
 * Writes the hint for a parameter that is found in the function's metadata. The wording depends on
 * whether its value or its ID is being edited, whether the parameter is mandatory, and whether the
 * host is the command line. An autocomplete-specific hint, when present, takes priority over
 * everything else.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public class KnownParameterHintProcessor : BaseHintProcessor, IHintProcessor
    {
        public void UpdateContext(IFunctionBuilderViewModelContext context)
        {
            this.LogAndDebugWrite("KnownParameterHintProcessor");
            // A non-blank autocomplete-specific hint is copied as is, and none of the token checks
            // below run.
            if (!string.IsNullOrWhiteSpace(context.AcSpecificHintText))
            {
                context.HintText = context.AcSpecificHintText;
                return;
            }

            // The parameter token is taken either from the selection itself or from the parent of
            // a selected value.
            var pidtok = context.SelectedToken as IFbParameterTokenViewModel;
            if (pidtok == null)
            {
                var vtok = context.SelectedToken as IFbParameterValueTokenViewModel;
                if (vtok != null)
                {
                    pidtok = vtok.Parent as IFbParameterTokenViewModel;
                }
            }
            // If any check fails, HintText is left unchanged.
            if (context.FunctionToken != null && context.FunctionMetadata != null && context.ParameterMetadata != null &&
                pidtok != null &&
                !string.IsNullOrWhiteSpace(pidtok.ParameterId) &&
                !string.IsNullOrWhiteSpace(pidtok.DisplayName))
            {
                var currentParameterDisplayName = pidtok.DisplayName;

                if (context.EditToken != null)
                {
                    // A value token as the edit token's parent means the parameter's value is
                    // being typed.
                    var vTok = context.EditToken.Parent as IFbParameterValueTokenViewModel;
                    if (vTok != null)
                    {
                        if (context.ParameterMetadata.IsMandatory)
                        {
                            // This check ignores case, so a display name of "Field" or "FIELD"
                            // gives "Type a Field mnemonic, or click a cell...". The command-line
                            // wording below leaves the suffix out.
                            var fieldSuffix = System.String.Equals(currentParameterDisplayName, "field", System.StringComparison.InvariantCultureIgnoreCase) ?
                                " mnemonic" : System.String.Empty;

                            // The doubled braces in these interpolated strings produce literal
                            // {key} and {0} markup, the same as the plain literals further down.
                            context.HintText =
                                (context.HostingApp != HostingAppEnum.CommandLine) ?
                                $"Type a {currentParameterDisplayName}{fieldSuffix}, or click a cell. Press {{key}}<Tab>{{0}} to continue."
                                :
                                $"Type a {currentParameterDisplayName}. Press {{key}}<Tab>{{0}} to continue.";
                        }
                        else
                        {
                            context.HintText =
                                (context.HostingApp != HostingAppEnum.CommandLine) ?
                                $"Type a value for {currentParameterDisplayName}, or click a cell. Press {{key}}<Tab>{{0}} to continue."
                                :
                                $"Type a value for {currentParameterDisplayName}. Press {{key}}<Tab>{{0}} to continue.";
                        }
                    }
                    else if (context.EditToken is IFbParameterIdTokenViewModel && !context.ParameterMetadata.IsMandatory)
                    {
                        context.HintText = (context.HostingApp != HostingAppEnum.CommandLine) ?
                            "Type an overide, or click a cell. Press {key}<Tab>{0} to continue."
                            :
                            "Type an override. Press {key}<Tab>{0} to continue.";
                    }
                    else
                    {
                        context.HintText = "Error in KnownParameterHintProcessor";
                    }

                }
                else
                {
                    // A known parameter without an edit token gets the error text rather than
                    // keeping its previous hint.
                    context.HintText = "Error in KnownParameterHintProcessor";
                }
            }
        }
    }
}
