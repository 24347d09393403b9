/*
 * Holds the shared state that HintManager.GenerateHint and the hint processors read and write
 * during one hint update. GenerateHint reads the token and autocomplete fields, then fills in the
 * function and parameter metadata, ParameterToken and IsTextMode. The chosen processor then writes
 * HintText.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Hintage
{
    public class FunctionBuilderViewModelContext : IFunctionBuilderViewModelContext
    {
        public IFbFunctionTokenViewModel FunctionToken { get; set; }
        public IFbTokenViewModel SelectedToken { get; set; }
        public IFbTextTokenViewModel EditToken { get; set; }
        public IFbParameterTokenViewModel ParameterToken { get; set; }

        public bool IsOptionalParameterContextMenuVisible { get; set; }
        public bool IsAcListVisible { get; set; }
        public bool IsAcListItemSelected { get; set; }

        public string AcSelectedKey { get; set; }
        public string AcSpecificHintText { get; set; }
        public bool AcIsPending { get; set; }

        public HostingAppEnum HostingApp { get; set; }

        public IFunctionMetadata FunctionMetadata { get; set; }
        public IParameterMetadata ParameterMetadata { get; set; }

        /// <summary>
        /// This is the output of every processor. When a processor's guard fails it leaves this
        /// untouched, so the previous hint stays.
        /// </summary>
        public string HintText { get; set; }
        public bool IsAutocompleteMode { get; set; }
        public bool IsTextMode { get; set; }
    }
}
