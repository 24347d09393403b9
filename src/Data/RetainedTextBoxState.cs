/*
 * Stores a text box's text and selection range as plain values.
 */
namespace Talrotro.FunctionBuilder.UI.Data
{
    public class RetainedTextBoxState
    {
        public string Text { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        /// <summary>
        /// Stores the values as given, with no range check against the text length.
        /// </summary>
        public void SetState(string text, int selectionStart, int selectionLength)
        {
            Text = text;
            SelectionStart = selectionStart;
            SelectionLength = selectionLength;
        }
    }
}
