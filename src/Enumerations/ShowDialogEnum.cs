/*
 * Names the dialogs that can be requested; BrowserDialog is zero, the default value.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum ShowDialogEnum
    {
        BrowserDialog,
        CalendarDialog,
        DateSelectionDialog,
        UserPreferencesDialog,
        SequencedPageDialog,
    }
}
