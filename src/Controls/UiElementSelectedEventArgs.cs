/*
 * Carries the UIElement that FlowDocumentEditor reports as selected.
 */
using System;
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public class UiElementSelectedEventArgs : EventArgs
    {
        public UIElement Element { get; set; }
    }
}
