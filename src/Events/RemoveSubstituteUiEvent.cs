/*
 * Prism aggregator event carrying only an untyped object payload.
 */
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class RemoveSubstituteUiEvent : CompositePresentationEvent<object>
    {
    }
}
