/*
 * Holds the editing logic for a NumberEditorField: parsing and reformatting typed text, keeping
 * NumericValue between MinimumValue and MaximumValue, and stepping the value up or down. The field
 * calls these methods when its text or properties change, and the controller reads and writes the
 * field's TextBox, NumericValue and TextIsInvalid. InhibitOnTextChanged is the shared guard: while
 * it is true, HandleTextChanged and SetValue return early, so the controller's own writes to the
 * text or value do not start another round of parsing or formatting.
 */
using System;
using System.Globalization;
using Talrotro.FunctionBuilder.Common.Resources;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Helpers;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public class NumberEditorFieldController
    {
        private NumberEditorField _field;

        private readonly TextFieldState _state = new TextFieldState();

        public NumberEditorFieldController(NumberEditorField field)
        {
            _field = field;
            State = new TextFieldState();
        }

        public bool InhibitOnTextChanged { get; set; }

        public TextFieldState State { get; set; }

        public void HandleTextChanged()
        {
            if (InhibitOnTextChanged)
                return;

            // Example: with MinimumValue 0 and IsIntegerOnly true the style stays None, so "-3"
            // and "2.5" both fail to parse and the text is marked invalid.
            var numberStyle = NumberStyles.None;
            if (this._field.MinimumValue < 0.0)
                numberStyle |= NumberStyles.AllowLeadingSign;
            if (!this._field.IsIntegerOnly)
                numberStyle |= NumberStyles.AllowDecimalPoint;

            // Text without any numeric character is marked invalid and left exactly as typed.
            if (!NumberTextHelper.HasNumericCharacter(_field.TextBox.Text))
            {
                _field.TextIsInvalid = true;
                return;
            }

            // Get the decimal string to convert to a number
            int cursorIndex = this._field.TextBox.SelectionStart;
            // cursorIndex is passed to the helpers by ref, and its value after them becomes the
            // new caret position.
            string str = NumberTextHelper.GetDecimalString(this._field.TextBox.Text, ref cursorIndex);

            // Force some formatting on the text box
            string newText = str;
            if (this._field.AlwaysShowSign)
                newText = NumberTextHelper.AddSign(newText, ref cursorIndex);
            this.InhibitOnTextChanged = true;
            this._field.TextBox.Text = newText;
            this._field.TextBox.SelectionStart = cursorIndex;
            this.InhibitOnTextChanged = false;

            double result;
            // Parsing uses str, before any sign is added, with the current UI culture's decimal
            // separator; both range bounds are inclusive.
            if (double.TryParse(str, numberStyle, CultureInfo.CurrentUICulture, out result) &&
                result <= this._field.MaximumValue &&
                result >= this._field.MinimumValue)
            {
                // While the flag is set, SetValue returns at once, so storing the value does not
                // rewrite the text being typed.
                this.InhibitOnTextChanged = true;
                this._field.NumericValue = result;
                this.InhibitOnTextChanged = false;
                this._field.TextIsInvalid = false;
            }
            else
                this._field.TextIsInvalid = true;
        }

        public void SetValue(double d)
        {
            // Out-of-range values leave the text as it is.
            if (this.InhibitOnTextChanged || !this.IsInRange(d))
                return;
            this._field.TextBox.Text = NumberTextHelper.Format(d, this._field.IsIntegerOnly, this._field.AlwaysShowSign);
            this._field.TextBox.SelectionStart = _state.SelectionStart;
            this._field.TextBox.SelectionLength = _state.SelectionLength;
        }

        public void MinimumValueChanged()
        {
            double minValue = this._field.MinimumValue;
            // Example: with MaximumValue 5, a new minimum of 10 raises the maximum to 10 first.
            if (_field.MaximumValue < minValue)
                this._field.MaximumValue = minValue;
            this.ForceValueIntoRange();
        }

        public void MaximumValueChanged()
        {
            this.ForceValueIntoRange();
        }

        public void IsIntegerOnlyChanged()
        {
            if (this._field.IsIntegerOnly)
            {
                double numericValue = this._field.NumericValue;
                // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
                if (this._field.IsIntegerOnly)
                    numericValue = Math.Round(numericValue);
                this._field.NumericValue = numericValue;
            }
            this.UpdateValueDisplay();
        }

        public void AlwaysShowSignChanged()
        {
            this.UpdateValueDisplay();
        }

        public void UpdateValueDisplay()
        {
            this.SetValue(this._field.NumericValue);
        }

        public double GetInitializationValue()
        {
            double num = this._field.MinimumValue;
            // Example: a minimum of 5 gives 5, and a minimum of -3 gives 0.
            return num > 0.0 ? num : 0.0;
        }

        public bool IsInRange()
        {
            return this.IsInRange(this._field.NumericValue);
        }

        public bool IsInRange(double d)
        {
            return d >= this._field.MinimumValue && d <= this._field.MaximumValue;
        }

        public void ForceValueIntoRange()
        {
            // An out-of-range value is reset to the minimum rather than the nearer bound: with a
            // range of 0 to 10, 15 becomes 0.
            if (!this.IsInRange(this._field.NumericValue))
                this._field.NumericValue = this._field.MinimumValue;
            this._field.TextIsInvalid = !this.IsInRange(this._field.NumericValue);
        }

        public string GetIntegerFormat()
        {
            // "+0;-0" writes an explicit sign for both positive and negative values, for example 5
            // as "+5", while "F0" gives "5".
            return this._field.AlwaysShowSign ? "+0;-0" : "F0";
        }

        public string GetDecimalFormat()
        {
            return this._field.AlwaysShowSign ? "+0;-0" : "F";
        }

        public void Increment()
        {
            // Math.Abs makes even a negative UpDownIncrement step upward.
            double d = _field.NumericValue + Math.Abs(_field.UpDownIncrement);
            if (_field.IsIntegerOnly)
                d = Math.Round(d);
            // Example: value -1 with step 1 reaches 0, which becomes 1 when PreventValueZero is
            // set.
            if (Math.Abs(d - 0.0) < 0.0001 && _field.PreventValueZero)
                d = 1.0;
            // A step that leaves the range beeps and keeps the current value.
            if (this.IsInRange(d))
            {
                this._field.NumericValue = d;
                this._field.TextIsInvalid = false;
            }
            else
                Console.Beep();
        }

        public void Decrement()
        {
            double d = this._field.NumericValue - Math.Abs(this._field.UpDownIncrement);
            if (this._field.IsIntegerOnly)
                d = Math.Round(d);
            // Mirrors Increment, except that a result of zero becomes -1.
            if (Math.Abs(d - 0.0) < 0.0001 && this._field.PreventValueZero)
                d = -1.0;
            if (this.IsInRange(d))
            {
                this._field.NumericValue = d;
                this._field.TextIsInvalid = false;
            }
            else
                Console.Beep();
        }
    }
}
