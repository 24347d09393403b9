/*
 * Wraps a WebBrowser control from the XAML; Navigate passes the given source string straight to it
 * to load that page.
 */
using System;
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View.Splashes
{
    /// <summary>
    /// Interaction logic for WebBrowserSplash.xaml
    /// </summary>
    public partial class WebBrowserSplash : UserControl
    {
        public WebBrowserSplash()
        {
            InitializeComponent();
        }

        public void Navigate(String source)
        {
            WebBrowser.Navigate(source);
        }
    }
}
