/*
 * Prism aggregator event publishing a sequence of strings to subscribers.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class AutocompleteListUpdatedEvent : CompositePresentationEvent<IEnumerable<string>>
    {
    }
}
