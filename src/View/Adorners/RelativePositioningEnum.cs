/*
 * Defines eight named placements, covering corners, centres and a dynamic top, for relative
 * positioning.
 */
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Talrotro.FunctionBuilder.UI.View.Adorners
{
    /// <summary>
    /// Relative positioning options
    /// </summary>
    public enum RelativePositioningEnum
    {
        /// <summary>
        /// None comes first, so it has value 0 and is the default of an unassigned field.
        /// </summary>
        None, TopLeft, TopRight, BottomLeft, BottomRight, Center, CenterTop, DynamicTop
    }
}
