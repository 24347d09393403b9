/*
 * Publishes a UserActionEvent through the Prism event aggregator on the calling thread's WPF
 * dispatcher, after marking the data as sent by this sender. The asynchronous form queues the
 * publish at Normal priority; the synchronous form invokes it directly and falls back to queuing
 * if anything throws.
 */
using System;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.UI.Events;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    public static class UserActionSender
    {
        public static void SendUserAction(IEventAggregator eventAggregator, UserActionData userActionData)
        {
            var AutocompleteEvent = eventAggregator.GetEvent<UserActionEvent>();

            userActionData.SetIsSentBySender();
            // BeginInvoke returns at once, and subscribers run later, when this thread's
            // dispatcher works through its queue.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action<UserActionData>(AutocompleteEvent.Publish),
                DispatcherPriority.Normal, userActionData);
        }

        public static void SendUserActionSynchronous(IEventAggregator eventAggregator,
            UserActionData userActionData)
        {
            try
            {
                var AutocompleteEvent = eventAggregator.GetEvent<UserActionEvent>();

                userActionData.SetIsSentBySender();
                Dispatcher.CurrentDispatcher.Invoke(new Action<UserActionData>(AutocompleteEvent.Publish),
                    DispatcherPriority.Normal, userActionData);
            }
            catch (Exception)
            {
                // Any exception, including one thrown by a subscriber during Publish, causes the
                // same data to be queued for publishing again.
                SendUserAction(eventAggregator, userActionData);
            }
        }
    }
}
