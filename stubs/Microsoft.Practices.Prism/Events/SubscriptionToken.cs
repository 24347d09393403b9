// Stands in for Prism 4 (Microsoft.Practices.Prism.Events.SubscriptionToken).
using System;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Names one subscription; disposing it unsubscribes it.</summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public bool Equals(SubscriptionToken other)
        {
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// Runs the action on every Dispose; Prism's runs it once only.
        /// </summary>
        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
        }
    }
}
