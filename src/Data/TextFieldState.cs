/*
 * Takes a snapshot of a WPF TextBox's text and selection with GetFrom and writes them back with
 * PutTo.
 */
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.Data
{
    public class TextFieldState
    {
        public TextFieldState()
        {
            // Starts empty, so calling PutTo before any GetFrom writes an empty string.
            Text = string.Empty;
        }

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public string Text { get; set; }

        public void GetFrom(TextBox textBox)
        {
            Text = textBox.Text;

            SelectionStart = textBox.SelectionStart;
            SelectionLength = textBox.SelectionLength;
        }

        public void PutTo(TextBox textBox) { 
            // Text is set before the selection, so the restored indices apply to the new content.
            textBox.Text = Text;

            textBox.SelectionStart = SelectionStart;
            textBox.SelectionLength = SelectionLength;
        }
    }
}
