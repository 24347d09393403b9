/*
 * A Button carrying an extra IsDefaultAction flag, stored as a dependency property that defaults
 * to false so styles and bindings can use it; the class itself adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public class DefaultActionButton : Button
    {      
        public bool IsDefaultAction
        {
            get { return (bool) GetValue(IsDefaultActionProperty); }
            set { SetValue(IsDefaultActionProperty, value); }
        }

        public static readonly DependencyProperty IsDefaultActionProperty =
            DependencyProperty.Register("IsDefaultAction", typeof(bool), typeof(DefaultActionButton), 
                new PropertyMetadata(false));
    }
}
