/*
 * Carries view-model state between the hint and prompt code. IHintManager.GenerateHint and
 * IHintProcessor.UpdateContext take it, IAutocomplete.GetViewModelContext receives it, and
 * IPrompt.Update consumes it. Every member is a settable property, covering the selected, edit and
 * parameter tokens, autocomplete list state, metadata, hint text and mode flags.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage
{
    public interface IFunctionBuilderViewModelContext
    {
        // For creating automation ids:
        IFbFunctionTokenViewModel FunctionToken { get; set; }

        // For hinting
        IFbTokenViewModel SelectedToken { get; set; }
        IFbTextTokenViewModel EditToken { get; set; }
        IFbParameterTokenViewModel ParameterToken { get; set; }
        bool IsOptionalParameterContextMenuVisible { get; set; }
        bool IsAcListVisible { get; set; }
        bool IsAcListItemSelected { get; set; }
        string AcSelectedKey { get; set; }
        string AcSpecificHintText { get; set; }
        bool AcIsPending { get; set; }
        HostingAppEnum HostingApp { get; set; }

        IFunctionMetadata FunctionMetadata { get; set; }
        IParameterMetadata ParameterMetadata { get; set; }

        string HintText { get; set; }
        bool IsAutocompleteMode { get; set; }
        bool IsTextMode { get; set; }
    }
}
