/*
 * Describes a dialog to open: its kind, title, size and chrome options.
 */
using System;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class ShowDialogInfo
    {
        public ShowDialogEnum DialogType { get; set; }
        public string Title { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool HasDropShadow { get; set; }
        public bool IsChromeless { get; set; }

        /// <summary>
        /// Callback that takes an IDialogViewModel; it stays null unless assigned.
        /// </summary>
        public Action<IDialogViewModel> InitializeCallback { get; set; }
    }
}
