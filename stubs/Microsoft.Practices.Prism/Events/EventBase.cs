// Stands in for Prism 4 (Microsoft.Practices.Prism.Events.EventBase).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Holds an event's subscriptions in subscription order.</summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions.Where(s => s.Token.Equals(token)))
                {
                    subscription.IsActive = false;
                }
                _subscriptions.RemoveAll(s => !s.IsActive);
            }
        }

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            var subscription = new Subscription { Token = new SubscriptionToken(Unsubscribe), Action = action, IsActive = true };
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        /// <summary>
        /// Calls the subscribers of the moment in order, on a copy of the list: one added during
        /// the publish waits for the next one, one removed during it is skipped from then on.
        /// </summary>
        protected void InternalPublish(Action<Delegate> invoke)
        {
            Subscription[] snapshot;
            lock (_subscriptions)
            {
                snapshot = _subscriptions.ToArray();
            }
            foreach (var subscription in snapshot)
            {
                if (subscription.IsActive)
                {
                    invoke(subscription.Action);
                }
            }
        }

        private class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public volatile bool IsActive;
        }
    }
}
