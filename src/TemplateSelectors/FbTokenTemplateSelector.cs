/*
 * Picks the DataTemplate used to display a function builder token by checking the runtime type of
 * the bound viewmodel. Each token viewmodel type maps to one template property, and those
 * properties are filled in from markup before WPF asks for a template. Items that are null or of
 * any other type get no template from this selector.
 */
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.TemplateSelectors
{
    /// <summary>
    /// A template selector that returns different templates based on which function builder token
    /// viewmodel whose content we need to display.
    /// </summary>
    public class FbTokenTemplateSelector : DataTemplateSelector
    {
        #region DataTemplates for the various types of FbToken

        /// <summary>
        /// Each property stays null until it is set, so a recognised viewmodel whose template was
        /// never assigned also gets null back.
        /// </summary>
        public DataTemplate FunctionTokenTemplate { get; set; }
        public DataTemplate FunctionIdTokenTemplate { get; set; }
        public DataTemplate ParameterTokenTemplate { get; set; }
        public DataTemplate ParameterIdTokenTemplate { get; set; }
        public DataTemplate ParameterValueTokenTemplate { get; set; }
        public DataTemplate TextBlockTokenTemplate { get; set; }
        public DataTemplate TextTokenTemplate { get; set; }
        public DataTemplate BlobTokenTemplate { get; set; }
        public DataTemplate LiteralTokenTemplate { get; set; }

        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item can occur while a container is being recycled or before content is
            // bound.
            if (item == null) return null;
            // The checks use "is", so they also match derived types; if one viewmodel type derives
            // from another listed here, whichever check comes first wins.
            if (item is FbFunctionTokenViewModel)
            {
                return FunctionTokenTemplate;
            }
            if (item is FbFunctionIdTokenViewModel)
            {
                return FunctionIdTokenTemplate;
            }
            if (item is FbParameterTokenViewModel)
            {
                return ParameterTokenTemplate;
            }
            if (item is FbParameterIdTokenViewModel)
            {
                return ParameterIdTokenTemplate;
            }
            if (item is FbParameterValueTokenViewModel)
            {
                return ParameterValueTokenTemplate;
            }
            if (item is FbBlobTokenViewModel)
            {
                return BlobTokenTemplate;
            }
            if (item is FbTextBlockTokenViewModel)
            {
                return TextBlockTokenTemplate;
            }
            if (item is FbTextTokenViewModel)
            {
                return TextTokenTemplate;
            }
            if (item is FbLiteralTokenViewModel)
            {
                return LiteralTokenTemplate;
            }
            // Unrecognised item types fall through to null, so this selector supplies no template
            // for them.
            return null;

        }

    }
}
