/*
 * Receives a list-updated notification that carries a single Guid identifier.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public interface IListUpdatedEventsSubscriber
    {
        void OnListUpdatedEvent(Guid uniqueIdentifier);
    }
}
