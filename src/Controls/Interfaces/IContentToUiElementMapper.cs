/*
 * Declares a mapping from an arbitrary content object to a WPF UIElement.
 */
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Controls.Interfaces
{
    public interface IContentToUiElementMapper
    {
        UIElement GetUiElement(object contentElement);
    }
}
