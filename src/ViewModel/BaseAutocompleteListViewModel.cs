/*
 * A base class for list view models that lets one listener learn when a list changes. Each
 * instance gets a fixed Guid, which is passed to the current subscriber whenever a subclass calls
 * OnListUpdated. At most one subscriber is held at a time.
 */
using System;
using Talrotro.FunctionBuilder.Common.Logging;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class BaseAutocompleteListViewModel : BaseViewModel
    {
        ///<summary>
        /// The Logger to be used by this ViewModel.
        ///</summary>
        [Dependency]
        public IFbLogger Logger { get; set; }

        ///<summary>
        /// The Event Aggregator
        ///</summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }
    
        /// <summary>
        /// Generated once when the instance is created and never reassigned, so the identifier a
        /// subscriber receives stays the same for the object's lifetime.
        /// </summary>
        private readonly Guid _uniqueIdentifier = Guid.NewGuid();

        public Guid UniqueIdentifier
        {
            get
            {
                return _uniqueIdentifier;
            }
        }

        private IListUpdatedEventsSubscriber _listUpdatedEventsSubscriber;

        /// <summary>
        /// Overwrites any earlier subscriber, so only the latest one registered will be notified.
        /// </summary>
        public void SubscribeToListUpdatedEvents(IListUpdatedEventsSubscriber subscriber)
        {
            _listUpdatedEventsSubscriber = subscriber;
        }

        public void UnsubscribeToListUpdatedEvents(IListUpdatedEventsSubscriber subscriber)
        {
            // The subscriber is only cleared when the caller passes the same instance that is
            // stored. Passing any other instance leaves the current subscriber in place.
            if (subscriber == _listUpdatedEventsSubscriber)
            {
                _listUpdatedEventsSubscriber = null;
            }
        }

        /// <summary>
        /// Subclasses call this after changing their list. When no subscriber is set, the call does
        /// nothing.
        /// </summary>
        protected void OnListUpdated()
        {
            if (_listUpdatedEventsSubscriber != null)
            {
                _listUpdatedEventsSubscriber.OnListUpdatedEvent(UniqueIdentifier);
            }
        }
    }
}
