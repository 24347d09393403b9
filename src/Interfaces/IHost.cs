/*
 * Represents the host around the function builder. It saves a token hierarchy to its target or
 * abandons the edit, wires drag and width handles, starts window management for the main view,
 * sets preferred dimensions and switches targets. WindowHandling, HostingApp, Title and IsClosed
 * are settable state.
 */
using System.Windows.Controls;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IHost
    {
        WindowHandlingEnum WindowHandling { get; set; }
        HostingAppEnum HostingApp { get; set; }
        void SaveFunctionToTarget(IFbTokenHierarchy tokenHierarchy);
        void AbandonEditToTarget(IFbTokenHierarchy tokenHierarchy);
        void SetDragHandle(System.Windows.UIElement uiElement);
        void SetWidthHandle(UserControl widthHandle, System.Windows.FrameworkElement functionBuilderView);
        void StartWindowManagement(UserControl mainView);
        void SetPreferredWindowDimensions();
        void SwitchTarget(string target);
        string Title { get; set; }

        bool IsClosed { get; set; }
    }
}
