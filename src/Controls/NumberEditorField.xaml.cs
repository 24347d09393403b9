/*
 * Hosts a numeric text box with optional up/down buttons and hands its behavior to a
 * NumberEditorFieldController created in the constructor. Most dependency properties with a change
 * callback pass the change to that controller; HasUpDown instead toggles the button panel
 * directly. A keystroke is first recorded into Controller.State during PreviewKeyDown, and the
 * text change it causes then goes to Controller.HandleTextChanged. Arrow keys and the two buttons
 * step the value through Controller.Increment and Decrement. Once the control is loaded, a value
 * outside the allowed range is replaced by the controller's initialization value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talrotro.FunctionBuilder.UI.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public partial class NumberEditorField : IFocusAcceptor
    {
        /// <summary>
        /// WPF runs a PropertyChangedCallback only when the effective value changes, so a new
        /// NumericValue reaches Controller.SetValue, but assigning the same value again does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty NumericValueProperty =
            DependencyProperty.Register(nameof(NumericValue), typeof(double), typeof(NumberEditorField),
                new PropertyMetadata(0.0, (o, args) =>
                {
                    if (o is NumberEditorField field)
                    {
                        field.Controller.SetValue((double) args.NewValue);
                    }
                }));

        public static readonly DependencyProperty IsIntegerOnlyProperty =
            DependencyProperty.Register(nameof(IsIntegerOnly), typeof(bool), typeof(NumberEditorField),
                new PropertyMetadata(false, (o, args) =>
                {
                    if (o is NumberEditorField field)
                    {
                        field.Controller.IsIntegerOnlyChanged();
                    }
                }));

        public static readonly DependencyProperty AlwaysShowSignProperty =
            DependencyProperty.Register("AlwaysShowSign", typeof(bool), typeof(NumberEditorField),
                new PropertyMetadata(false, (s, args) =>
                {
                    if (s is NumberEditorField field)
                    {
                        field.Controller.AlwaysShowSignChanged();
                    }
                }));

        /// <summary>
        /// Changing PreventValueZero only refreshes the displayed value and does not touch
        /// NumericValue here.
        /// </summary>
        public static readonly DependencyProperty PreventValueZeroProperty =
            DependencyProperty.Register(nameof(PreventValueZero), typeof(bool), typeof(NumberEditorField),
                new PropertyMetadata(false, (s, args) =>
                {
                    if (s is NumberEditorField field)
                    {
                        field.Controller.UpdateValueDisplay();
                    }
                }));

        /// <summary>
        /// Defaults to true. A change shows or collapses UpDownPanel directly, without involving
        /// the controller, and Collapsed also frees the panel's layout space.
        /// </summary>
        public static readonly DependencyProperty HasUpDownProperty =
            DependencyProperty.Register("HasUpDown", typeof(bool), typeof(NumberEditorField),
                new PropertyMetadata(true, (s, args) =>
                {
                    if (s is NumberEditorField field)
                    {
                        field.UpDownPanel.Visibility = (bool) args.NewValue ? Visibility.Visible : Visibility.Collapsed;
                    }
                }));

        /// <summary>
        /// Defaults to 1.0 and is stored without a change callback.
        /// </summary>
        public static readonly DependencyProperty UpDownIncrementProperty =
            DependencyProperty.Register(nameof(UpDownIncrement), typeof(double), typeof(NumberEditorField),
                new PropertyMetadata(1.0));

        /// <summary>
        /// Both bounds default to 0.0, and each change is reported to the controller through its
        /// own notification method.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.Register(nameof(MinimumValue), typeof(double), typeof(NumberEditorField),
                new PropertyMetadata(0.0, (s, args) =>
                {
                    if (s is NumberEditorField field)
                    {
                        field.Controller.MinimumValueChanged();
                    }
                }));

        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register(nameof(MaximumValue), typeof(double), typeof(NumberEditorField),
                new PropertyMetadata(0.0, (s, args) =>
                {
                    if (s is NumberEditorField field)
                    {
                        field.Controller.MaximumValueChanged();
                    }
                }));

        /// <summary>
        /// TextIsInvalid and ShowErrors have no callbacks; TextIsInvalid defaults to false and
        /// ShowErrors defaults to true.
        /// </summary>
        public static readonly DependencyProperty TextIsInvalidProperty =
            DependencyProperty.Register(nameof(TextIsInvalid), typeof(bool), typeof(NumberEditorField),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowErrorsProperty =
            DependencyProperty.Register(nameof(ShowErrors), typeof(bool), typeof(NumberEditorField),
                new PropertyMetadata(true));

        public NumberEditorField()
        {
            InitializeComponent();

            // Created after InitializeComponent and before the Loaded handler is attached; the
            // property callbacks and event handlers below go through it.
            Controller = new NumberEditorFieldController(this);

            // In the designer the Loaded handler is not attached, so no range correction or
            // display refresh runs there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += (sender, args) =>
                {
                    // On Loaded, an out-of-range value is replaced, and assigning NumericValue
                    // runs its callback and so Controller.SetValue; an in-range value only has its
                    // text refreshed.
                    if (!Controller.IsInRange())
                    {
                        NumericValue = Controller.GetInitializationValue();
                    }
                    else
                    {
                        Controller.UpdateValueDisplay();
                    }
                };
            }
        }

        /// <summary>
        /// Set only in the constructor; other code can read it but not replace it.
        /// </summary>
        public NumberEditorFieldController Controller { get; private set; }

        public double NumericValue
        {
            get { return (double) GetValue(NumericValueProperty); }
            set { SetValue(NumericValueProperty, value); }
        }

        public bool IsIntegerOnly
        {
            get { return (bool) GetValue(IsIntegerOnlyProperty); }
            set { SetValue(IsIntegerOnlyProperty, value); }
        }
        
        public bool AlwaysShowSign
        {
            get { return (bool) GetValue(AlwaysShowSignProperty); }
            set { SetValue(AlwaysShowSignProperty, value); }
        }

        public bool PreventValueZero
        {
            get { return (bool) GetValue(PreventValueZeroProperty); }
            set { SetValue(PreventValueZeroProperty, value); }
        }

        public bool HasUpDown
        {
            get { return (bool) GetValue(HasUpDownProperty); }
            set { SetValue(HasUpDownProperty, value); }
        }

        public double UpDownIncrement
        {
            get { return (double) GetValue(UpDownIncrementProperty); }
            set { SetValue(UpDownIncrementProperty, value); }
        }

        public double MinimumValue
        {
            get { return (double) GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public double MaximumValue
        {
            get { return (double) GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public bool TextIsInvalid
        {
            get { return (bool) GetValue(TextIsInvalidProperty); }
            set { SetValue(TextIsInvalidProperty, value); }
        }

        public bool ShowErrors
        {
            get { return (bool) GetValue(ShowErrorsProperty); }
            set { SetValue(ShowErrorsProperty, value); }
        }

        private void TextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown fires before the text box applies the key, so the state taken here
            // reflects the text as it was before the edit that TextChanged then reports.
            Controller.State.GetFrom((TextBox) sender);
        }

        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Controller.HandleTextChanged();
        }

        private void ButtonBase_OnClick_Up(object sender, RoutedEventArgs e)
        {
            Controller.Increment();
        }

        private void ButtonBase_OnClick_Down(object sender, RoutedEventArgs e)
        {
            Controller.Decrement();
        }

        private void UpButton_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Marking the key handled stops the arrow from routing further, and focus is put
                // back on the button so further presses keep stepping.
                e.Handled = true;
                Controller.Increment();
                ((Button) sender).Focus();
            }
        }

        private void DownButton_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                e.Handled = true;
                Controller.Decrement();
                ((Button) sender).Focus();
            }
        }

        /// <summary>
        /// Stepping on KeyUp gives one step per key release, because a held arrow key repeats
        /// KeyDown but raises KeyUp only once.
        /// </summary>
        private void TextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                e.Handled = true;
                Controller.Increment();
                TextBox.Focus();
            }
            else if (e.Key == Key.Down)
            {
                e.Handled = true;
                Controller.Decrement();
                TextBox.Focus();
            }
        }

        public void AcceptFocus()
        {
            // Focuses the text box and puts the caret after the last character with nothing
            // selected, since SelectionStart equal to Text.Length is the end position.
            TextBox.Focus();
            TextBox.SelectionStart = TextBox.Text.Length;
            TextBox.SelectionLength = 0;
        }
    }
}
