// Stands in for Prism 4 (Microsoft.Practices.Prism.Events.DataEventArgs<TData>).
using System;

namespace Microsoft.Practices.Prism.Events
{
    public class DataEventArgs<TData> : EventArgs
    {
        public DataEventArgs(TData value)
        {
            Value = value;
        }

        public TData Value { get; }
    }
}
