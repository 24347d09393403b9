/*
 * Payload for a token context menu: the UI element, a point relative to that element, and the user
 * actions that are enabled.
 */
using System.Collections.Generic;
using System.Windows;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class ShowTokenContextMenuEventFreight
    {
        public UIElement Element { get; set; }
        public Point ElementRelativePosition { get; set; }
        public IEnumerable<UserActionEnum> EnabledActions { get; set; }
    }
}
