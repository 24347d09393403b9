// Stands in for Prism 4 (Microsoft.Practices.Prism.Events.CompositePresentationEvent<TPayload>).
using System;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>An event with a payload; subscribers are called on the publishing thread.</summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            return InternalSubscribe(action);
        }

        public void Publish(TPayload payload)
        {
            InternalPublish(action => ((Action<TPayload>)action)(payload));
        }
    }
}
