using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ExternalValueManagement {
    /// <summary>
    /// Tracks the latest requested value per token id and batches service calls through a timed
    /// action, delivering results to ResultHandler.
    /// </summary>
    public class ExternalValueManager : IExternalValueManager {
        private const int EXTERNAL_VALUE_COALESCENCE_TIMER_INTERVAL_IN_MS = 1000;
        private readonly Dictionary<Guid, ExternalValue> _currentRequests = new Dictionary<Guid, ExternalValue>();
        private readonly TimedAction<IEnumerable<ExternalValue>> _externalValueTimedAction;
        /// <summary>
        /// False until the first batch of a round is queued; GetExternalValues resets it once the
        /// pending batch is sent.
        /// </summary>
        private bool _doCoalesceRequests = false;

        public ExternalValueManager() {
            _externalValueTimedAction = new TimedAction<IEnumerable<ExternalValue>> {
                Action = GetExternalValues,
                CoalesceDataFunc = (oldData, newData) => {
                    // The first request after a batch is sent passes through unmerged; later requests
                    // before the next send are merged with the pending ones.
                    if (_doCoalesceRequests) {
                        // Get a collection of all requested ExternalValue objects from the new and the old queue, keyed by their ids,
                        // starting from the TAIL of the new queue (ie reversed) since these were the most recent requests
                        var uniqueIdValues = new Dictionary<Guid, ExternalValue>();
                        // Newest entries come first, so for a duplicated id the most recent
                        // request wins. For example, new [A2] and old [A1, B1] give A2 and B1.
                        newData.Reverse().Concat(oldData.Reverse()).ToList().ForEach(ev => {
                            if (!uniqueIdValues.ContainsKey(ev.UniqueIdentifier)) {
                                uniqueIdValues.Add(ev.UniqueIdentifier, ev);
                            }
                        });

                        // Return the results to the timed action function
                        return uniqueIdValues.Values;
                    }
                    _doCoalesceRequests = true;
                    return newData;
                },
                ActionDispatcher = Dispatcher.CurrentDispatcher,
                Delay = new TimeSpan(0, 0, 0, 0, EXTERNAL_VALUE_COALESCENCE_TIMER_INTERVAL_IN_MS)
            };
        }

        public Action<IEnumerable<ExternalValue>> ResultHandler { get; set; }

        [Dependency] public IFbLogger Logger { get; set; }

        [Dependency] public IExternalValueService ExternalValueService { get; set; }

        /// <summary>
        /// Only parameter tokens with an assigned parameter and a non-blank string value produce
        /// requests.
        /// </summary>
        public static IEnumerable<ExternalValue> GetExternalValuesRequests(IUserActionContext context) {
            return context.TokenHierarchy.GetAllSubTokens().OfType<FbParameterValueToken>().Where(pvt => pvt != null && pvt.Parameter != null && !pvt.Parameter.IsUnassigned)
                .Select(pvt => new ExternalValue {
	                UniqueIdentifier = pvt.UniqueIdentifier,
	                TextValue = pvt.GetStringValue(),
	                IsValueLiteral = pvt.IsValueLiteral
                })
                .Where(ev => !string.IsNullOrWhiteSpace(ev.TextValue))
                .AsEnumerable();
        }

        /// <summary>
        /// Keeps _currentRequests in line with the tokens now present and sends only values that
        /// changed or are new.
        /// </summary>
        public void RequestExternalValues(IUserActionContext context) {
            var externalValues = GetExternalValuesRequests(context).ToList();
            // Remove the undone guids from the request list
            _currentRequests.Keys
                .Where(uid => externalValues.All(ev => ev.UniqueIdentifier != uid))
                .ToList()
                .ForEach(uid => _currentRequests.Remove(uid));
            // If the request is a duplicate (same value for same uid), don't bother requesting
            externalValues.Where(ev => _currentRequests.ContainsKey(ev.UniqueIdentifier) &&
                                 string.Equals(ev.TextValue, _currentRequests[ev.UniqueIdentifier].TextValue) &&
                                 ev.IsValueLiteral == _currentRequests[ev.UniqueIdentifier].IsValueLiteral)
                .ToList()
                .ForEach(dev => externalValues.Remove(dev));

            // Set new requests
            if (externalValues.Any()) {
                // ToList here copies the list so logging does not iterate the list that is queued
                // next.
                externalValues.ToList().ForEach(ev => { Logger.GetLogger(this).Debug("############# Requesting value for uid={0}, text={1}", ev.UniqueIdentifier, ev.TextValue); });
                externalValues.ForEach(ev => { _currentRequests[ev.UniqueIdentifier] = ev; });
                // The batch is delayed by the coalescence interval of 1000 ms, so rapid edits
                // collapse into one service call.
                _externalValueTimedAction.DoTimedAction(externalValues);
            }
        }

        /// <summary>
        /// A faulted service task is logged and its values are dropped from _currentRequests on
        /// the dispatcher, so the next request sends them again.
        /// </summary>
        private void GetExternalValues(IEnumerable<ExternalValue> evs) {
            _doCoalesceRequests = false;
            var dispatcher = Dispatcher.CurrentDispatcher;
            ExternalValueService
                .GetExternalValueAsync(evs)
                .ContinueWith(t1 => {
                    if (t1.IsFaulted || t1.IsCanceled) {
                        Logger.GetLogger(this).Debug("External value request failed: {0}", t1.Exception);
                        dispatcher.BeginInvoke(new Action(() => evs
                            .Where(ev => _currentRequests.ContainsKey(ev.UniqueIdentifier) && _currentRequests[ev.UniqueIdentifier] == ev)
                            .ToList()
                            .ForEach(ev => _currentRequests.Remove(ev.UniqueIdentifier))));
                        return;
                    }
                    SetExternalValues(t1.Result);
                });
        }

        /// <summary>
        /// Runs on the task continuation thread, not necessarily the dispatcher thread;
        /// ResultHandler must cope with that.
        /// </summary>
        private void SetExternalValues(IEnumerable<ExternalValue> evs) {
            ResultHandler?.Invoke(evs);
        }
    }
}
