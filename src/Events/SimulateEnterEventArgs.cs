/*
 * EventArgs carrying one settable DidTriggerEnterEvent flag that handlers can set.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.Events {
    public class SimulateEnterEventArgs : EventArgs {
        public bool DidTriggerEnterEvent { get; set; }
    }
}
