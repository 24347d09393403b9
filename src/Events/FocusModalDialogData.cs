/*
 * Payload holding a single settable DidFocusModalDialog flag.
 */
namespace Talrotro.FunctionBuilder.UI.Events
{
    public class FocusModalDialogData
    {
        public bool DidFocusModalDialog { get; set; }
    }
}
