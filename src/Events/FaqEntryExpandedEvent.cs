/*
 * Prism aggregator event carrying a FaqEntryViewModel instance as its payload.
 */
using Talrotro.FunctionBuilder.UI.ViewModel.Overlay;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class FaqEntryExpandedEvent : CompositePresentationEvent<FaqEntryViewModel>
    {
    }
}
