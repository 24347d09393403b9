/*
 * Prism aggregator event carrying a WPF UserControl instance as its payload.
 */
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class UiIsLoadedEvent : CompositePresentationEvent<UserControl>
    {
    }
}
