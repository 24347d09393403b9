using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Data
{
    public class AutocompleteContext
    {
        public AutocompleteDisplayEnum CurrentAutocompleteDisplay { get; set; }
        public AutocompleteSubdisplayEnum Subdisplay { get; set; }
        /// <summary>
        /// The AcFields subdisplay does not count as a subpanel, nor does AcNone.
        /// </summary>
        public bool IsShowingSubpanel => Subdisplay != AutocompleteSubdisplayEnum.AcNone && Subdisplay != AutocompleteSubdisplayEnum.AcFields;
        public bool IsLiteralValueEditorSelected { get; set; }
    }
}
