/*
 * Event arguments carrying one Guid value to handlers.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class GuidEventArgs : EventArgs
    {
        public Guid Guid { get; set; }
    }
}
