/*
 * Names the subpanels of an autocomplete display, with AcNone at zero for no subpanel.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum AutocompleteSubdisplayEnum
    {
        AcNone,
        AcFields,
        AcOverrides,
        AcFieldFormat
    }
}
