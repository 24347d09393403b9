// Stands in for Prism 4 (Microsoft.Practices.Prism.Events.IEventAggregator).
namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        /// <summary>The one instance of the event type that this aggregator holds.</summary>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
