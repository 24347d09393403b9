/*
 * Shows the overrides available for a function as an editable list and returns the ones the user
 * changed. Reset with a context records the function data, the selected parameter value's position
 * and its existing overrides. Reset without a context then asks a named async service for the
 * override set and queues GetFieldOverrides on the current dispatcher. GetFieldOverrides rebuilds
 * Overrides from that set, filling in existing values, and starts a second lookup whose results
 * ReadOverrideFieldsValues applies as current values. Overrides is shared between these steps and
 * guarded by _syncObject; MoveSelection cycles the selection and GetActionOnSelect reports the
 * edited items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection.Emit;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.ValueService;
using Unity;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class AutocompleteOverrideListViewModel : BaseAutocompleteListViewModel, IAutocompleteViewModel
    {
        /// <summary>
        /// Both commands only publish a user action through EventAggregator. They read the property
        /// when run, so the aggregator injected after construction is the one used.
        /// </summary>
        public AutocompleteOverrideListViewModel()
        {
            Overrides = new  ObservableCollection<OverrideItemViewModel>();

            OkCommand = new DelegateCommand(
                () =>
                UserActionSender.SendUserAction(
                    this.EventAggregator,
                    new UserActionData() {UserAction = UserActionEnum.Tab, OriginatingToken = null}));
            CancelCommand = new DelegateCommand(
                () =>
                {
                    UserActionSender.SendUserAction(
                        this.EventAggregator,
                        new UserActionData() { UserAction = UserActionEnum.Escape, OriginatingToken = null });

                });
        }


        #region [  dependency injection   ]

        /// <summary>
        /// Resolves both the named override-set service and a fresh OverrideItemViewModel for every
        /// row in GetFieldOverrides.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFbLogger Logger { get; set; }

        [Dependency]
        public IModelMetadataHelper ModelMetadataHelper { get; set; }

        private IEventAggregator _eventAggregator = null;
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get
            {
                return this._eventAggregator;
            }
            set
            {
                if (this._eventAggregator == value) { return; }
                this._eventAggregator = value;
                this.OnPropertyChanged("EventAggregator");
            }
        }

        [Dependency]
        public IFieldValueLookupAsyncService FieldValueLookupAsyncService { get; set; }

        [Dependency]
        public IHost Host { get; set; }
        #endregion

        #region [  bindable properties  ]

        /// <summary>
        /// Set by ResetFromContext from the function token. A later Reset without context uses it
        /// to request overrides, and GetFieldOverrides reads its metadata Id to pick the ordering.
        /// </summary>
        private IFunctionData _functionData;

        /// <summary>
        /// Locks the rebuild of Overrides in GetFieldOverrides against ReadOverrideFieldsValues,
        /// which writes current values from a thread-pool thread.
        /// </summary>
        private object _syncObject = new object();

        private DelegateCommand _okCommand = null;
        public DelegateCommand OkCommand
        {
            get
            {
                return this._okCommand;
            }
            set
            {
                if (this._okCommand == value) { return; }
                this._okCommand = value;
                this.OnPropertyChanged("OkCommand");
            }
        }

        private DelegateCommand _cancelCommand = null;
        public DelegateCommand CancelCommand
        {
            get
            {
                return this._cancelCommand;
            }
            set
            {
                if (this._cancelCommand == value) { return; }
                this._cancelCommand = value;
                this.OnPropertyChanged("CancelCommand");
            }
        }

        private ObservableCollection<OverrideItemViewModel> _overrides = null;
        public ObservableCollection<OverrideItemViewModel> Overrides
        {
            get
            {
                return this._overrides;
            }
            set
            {
                if (this._overrides == value) { return; }
                this._overrides = value;
                this.OnPropertyChanged("Overrides");
            }
        }

        private OverrideItemViewModel _selectedOverride = null;
        public OverrideItemViewModel SelectedOverride
        {
            get
            {
                return this._selectedOverride;
            }
            set
            {
                if (this._selectedOverride == value) { return; }
                this._selectedOverride = value;
                this.OnPropertyChanged("SelectedOverride");
            }
        }

        /// <summary>
        /// When not blank, the function data is filtered for this field before the lookup, and the
        /// field id is sent along with ParameterValueIndex; GetActionOnSelect returns it as
        /// CurrentValue.
        /// </summary>
        private string _fieldIdSelectedInList = null;
        public string FieldIdSelectedInList
        {
            get
            {
                return this._fieldIdSelectedInList;
            }
            set
            {
                if (String.Equals(this._fieldIdSelectedInList, value, StringComparison.Ordinal)) { return; }
                this._fieldIdSelectedInList = value;
                this.OnPropertyChanged("FieldIdSelectedInList");
            }
        }

        private IAutocompleteFilterUiViewModel autocompleteFilterUiViewModel_;
        public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
        {
            get { return this.autocompleteFilterUiViewModel_; }
            set
            {
                if (object.ReferenceEquals(this.autocompleteFilterUiViewModel_,  value)) { return; }
                this.autocompleteFilterUiViewModel_ = value;
                this.OnPropertyChanged("AutocompleteFilterUiViewModel");
            }
        }

        /// <summary>
        /// Position of the selected parameter value within its parameter's values, or -1 if IndexOf
        /// finds none; passed to the override-set service.
        /// </summary>
        private int _parameterValueIndex = 0;
        public int ParameterValueIndex
        {
            get
            {
                return this._parameterValueIndex;
            }
            set
            {
                if (this._parameterValueIndex == value) { return; }
                this._parameterValueIndex = value;
                this.OnPropertyChanged("ParameterValueIndex");
            }
        }

        /// <summary>
        /// Raised by MoveSelection and cleared by a one-shot timer 500 ms later.
        /// </summary>
        private bool _inhibitNextDownArrow = false;
        public bool InhibitNextDownArrow
        {
            get { return _inhibitNextDownArrow; }
            set
            {
                if (_inhibitNextDownArrow == value) { return; }
                _inhibitNextDownArrow = value;
                this.OnPropertyChanged("InhibitNextDownArrow");
            }
        }

        public string ValueColumnHeaderText
        {
            get
            {
                return
                    this.Host.HostingApp == HostingAppEnum.TactilePanel
                        ? "Value"
                        : "Value (Ctrl-Q toggles quotes)";
            }

            // Stores nothing: the text is derived from the hosting app, and a differing value only
            // raises the change so bindings re-read the getter.
            set
            {
                if (String.Equals(this.ValueColumnHeaderText, value, StringComparison.Ordinal)) { return; }
                this.OnPropertyChanged("ValueColumnHeaderText");
            }
        }

        public string ValueColumnTooltip
        {
            get
            {
                return
                    this.Host.HostingApp == HostingAppEnum.TactilePanel
                        ? null
                        : "If value is not empty, Ctrl-Q toggles the quotes.";
            }

            // Same pattern as ValueColumnHeaderText; on the tactile panel the tooltip is null.
            set
            {
                if (string.Equals(this.ValueColumnTooltip, value, StringComparison.Ordinal)) { return; }
                this.OnPropertyChanged("ValueColumnTooltip");
            }
        }


        #region [ implemented functions ]

        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
        }

        [Obsolete]
        public void SetPropertiesInContext(UserActionContext context)
        {
        }
        #endregion

        #endregion

        #region [  autocomplete filter properties  ]

        private bool _isAutocompleteVisible = false;
        /// <summary>
        /// Indicates whether an AutocompleteFilter is visible.
        /// </summary>
        public bool IsAutocompleteVisible
        {
            get
            {
                return this._isAutocompleteVisible;
            }
            set
            {
                if (this._isAutocompleteVisible == value)
                {
                    return;
                }
                this._isAutocompleteVisible = value;
                this.OnPropertyChanged("IsAutocompleteVisible");
            }
        }

        private string _valueFormatString = null;
        public string ValueFormatString
        {
            get
            {
                return this._valueFormatString;
            }
            set
            {
                if (string.Equals(this._valueFormatString, value, StringComparison.Ordinal)) { return; }
                this._valueFormatString = value;
                this.OnPropertyChanged("ValueFormatString");
            }
        }
        #endregion


        #region [ IAutocompleteViewModel ]
        /// <summary>
        /// Clears the selection first, then runs only one branch. With a context the state is
        /// reloaded but nothing is requested, so the list is fetched by a later call without a
        /// context, and only if function data has already been set.
        /// </summary>
        public void Reset(IUserActionContext context)
        {
            this.SelectedOverride = null;

            if (context != null)
            {
                this.ResetFromContext(context);
            }
            else if (this._functionData != null)
            {
                this.RequestOverridesFromService(this._functionData);
            }
        }

        /// <summary>
        /// Cycles the selection through Overrides in either direction, wrapping at both ends. With
        /// nothing selected, MoveDown picks the first item and any other action the last; both give
        /// null on an empty list. A selection no longer in Overrides is left unchanged.
        /// </summary>
        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            if (this.SelectedOverride == null)
            {
                this.SelectedOverride = action == AutocompleteViewModelActionEnum.MoveDown
                    ? this.Overrides.FirstOrDefault()
                    : this.Overrides.LastOrDefault();
            }
            else if (this.Overrides.Contains(this.SelectedOverride))
            {
                var selectedIndex = Overrides.IndexOf(SelectedOverride);
                var delta = action == AutocompleteViewModelActionEnum.MoveDown ? 1 : -1;

                // C# remainder keeps the sign: with 3 items, down from index 2 gives (2+1)%3 = 0,
                // while up from index 0 gives (0-1)%3 = -1.
                selectedIndex = (selectedIndex + delta) % this.Overrides.Count;
                // A negative result can only be -1, which maps to the last item, index 2 in the
                // example above.
                selectedIndex = selectedIndex < 0 ? this.Overrides.Count - 1 : selectedIndex;

                this.SelectedOverride = this.Overrides[selectedIndex];
            }

            if (context != null)
            {
                if (this.SelectedOverride != null)
                {
                    context.GiveAutocompleteFocus = true;
                }

                // The flag stays set for 500 ms. The timer runs on the current dispatcher and
                // stops itself on its first tick, so it fires once.
                this.InhibitNextDownArrow = true;
                new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 500), DispatcherPriority.Normal,
                    (s, e) =>
                    {
                        (s as DispatcherTimer).Stop();
                        this.InhibitNextDownArrow = false;
                    }, Dispatcher.CurrentDispatcher).Start();
            }
        }

        /// <summary>
        /// Returns only items with IsChanged, so rows merely loaded with existing values are left
        /// out. Values are trimmed, and a quoted value is marked as non-literal: a row edited to '
        /// 5 ' with quotes on yields OverrideValue '5' and IsOverrideValueLiteral false.
        /// </summary>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            List<OverrideInfo> overridesToAdd = this.Overrides.AsEnumerable().Where(oivm=>oivm.IsChanged).Select(oivm => new OverrideInfo {OverrideId = oivm.Key, OverrideValue = oivm.Value.Trim(), IsOverrideValueLiteral = !oivm.IsValueQuoted}).ToList();
            return new AutocompleteActionOnSelect() {Overrides = overridesToAdd, CurrentValue = this.FieldIdSelectedInList};
        }

        /// <summary>
        /// Returns an empty array, so callers see no matches.
        /// </summary>
        public IEnumerable<object> GetCurrentMatches()
        {
            return new object[0];
        }


        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        /// <summary>
        /// Hides the generic autocomplete list and its selection, and shows hint text pointing to
        /// the overrides panel.
        /// </summary>
        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = "Edit Overrides in the panel below. Ctrl-TAB to return to the list.";
        }
        #endregion

        #region [   private functions    ]

        /// <summary>
        /// Reloads state from a user-action context. An Initialize action empties Overrides, and a
        /// function token resets the existing overrides and the function data. Exceptions are
        /// logged and not rethrown, so a failure midway leaves whatever state was set before it.
        /// </summary>
        private void ResetFromContext(IUserActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                if (context.UserActionData.UserAction == UserActionEnum.Initialize)
                {
                    this.Overrides.Clear();
                }

                if (context.FunctionToken != null)
                {
                    // Cleared before refilling so overrides from a previously selected token do
                    // not carry over.
                    this._existingOverrideValues.Clear();
                    this._functionData = this.ModelMetadataHelper.GetFunctionData(context.FunctionToken);

                    {
                        IFbParameterValueToken parameterValue = context.SelectedToken as IFbParameterValueToken;
                        if (parameterValue != null)
                        {
                            // ToList materializes the values so IndexOf can search them; a token
                            // not among them gives -1.
                            this.ParameterValueIndex = parameterValue.Parameter.Values.ToList().IndexOf(parameterValue);

                            // Keyed by OverrideId. Dictionary.Add throws on a repeated id, which
                            // lands in the catch below with only the earlier ids recorded.
                            parameterValue.Overrides.ForEach(
                                ov => this._existingOverrideValues.Add(ov.OverrideId, new OverrideInfo()
                                {   OverrideId = ov.OverrideId,
                                    IsOverrideIdLiteral = ov.IsOverrideIdLiteral,
                                    OverrideValue = ov.OverrideValue,
                                    IsOverrideValueLiteral = ov.IsOverrideValueLiteral}));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.Logger.GetLogger(this).ErrorException("Error in ResetFromContext", e);
            }
        }

        /// <summary>
        /// Overrides already on the selected parameter value, keyed by override id; used to prefill
        /// Value and quoting when the list is rebuilt.
        /// </summary>
        private readonly Dictionary<string, OverrideInfo> _existingOverrideValues = new Dictionary<string, OverrideInfo>();

        /// <summary>
        /// Starts the asynchronous override-set lookup and hands its result to GetFieldOverrides.
        /// Throws on null function data; other failures are logged.
        /// </summary>
        private void RequestOverridesFromService(IFunctionData functionData)
        {
            if (functionData == null)
            {
                throw new ArgumentNullException("functionData");
            }
            try
            {
                IFunctionMetadata functionMetadata = functionData.FunctionMetadata;
                // The service is resolved by a registration name that the function metadata
                // supplies, so the provider can differ per function.
                IStandardSetProviderAsyncService fieldOverridesLookupService = this.Container.Resolve<IStandardSetProviderAsyncService>(functionMetadata.GetAsyncOverridesServiceProviderName());
                if ( ! String.IsNullOrWhiteSpace(FieldIdSelectedInList))
                {
                    ModelMetadataHelper.FilterFunctionDataForOverrides(functionData, FieldIdSelectedInList);
                }
                IAsyncResult iar = fieldOverridesLookupService.BeginGetValuesOfSet(functionData, new Tuple<int, string>(this.ParameterValueIndex, this.FieldIdSelectedInList));
                // GetFieldOverrides is queued rather than called, so it runs later on this
                // thread's dispatcher. It receives the same dictionary instance, not a snapshot.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action<IAsyncResult, IStandardSetProviderAsyncService, Dictionary<string, OverrideInfo>, IFunctionData>(this.GetFieldOverrides), DispatcherPriority.Normal, iar, fieldOverridesLookupService, this._existingOverrideValues, functionData);
            }

            catch (Exception e)
            {
                this.Logger.GetLogger(this).ErrorException("Error in RequestOverridesFromService", e);
            }
        }

        /// <summary>
        /// Builds one OverrideItemViewModel per entry of the service result inside the lock. It
        /// then starts a lookup of current values for all keys and processes it through
        /// ReadOverrideFieldsValues off the calling thread.
        /// </summary>
        private void GetFieldOverrides(IAsyncResult iar, IStandardSetProviderAsyncService fieldOverridesLookupService, Dictionary<string, OverrideInfo> existingOverrideValues, IFunctionData functionData)
        {
            IAsyncResult fieldValuesResult;

            lock (_syncObject)
            {
                // For the function whose metadata Id is "BQL" the service order is kept; every
                // other function's overrides are sorted by key.
                bool doKeepServiceSpecifiedOrder = this._functionData.FunctionMetadata.Id == "BQL";

                this.Overrides.Clear();
                var fieldOverrides = fieldOverridesLookupService.EndGetValuesOfSet(iar);

                (doKeepServiceSpecifiedOrder 
                    ? fieldOverrides.ToList() 
                    : fieldOverrides.OrderBy(kdt => kdt.Key).ToList())
                .ForEach(
                    fo =>
                    {
                        var oi = this.Container.Resolve<OverrideItemViewModel>();
                        oi.Key = fo.Key;
                        oi.Description = fo.Description;
                        oi.ExtendedDescription = fo.ExtendedDescription;
                        oi.DoShowExtendedDescription = false;
                        // An override already on the token supplies the value and quoting, while a
                        // new one starts empty and quoted. For example, an existing literal
                        // override gives IsValueQuoted false.
                        oi.Value = existingOverrideValues.ContainsKey(fo.Key) ? existingOverrideValues[fo.Key].OverrideValue : string.Empty;
                        oi.IsValueQuoted = existingOverrideValues.ContainsKey(fo.Key) ? !existingOverrideValues[fo.Key].IsOverrideValueLiteral: true;
                        // Cleared last, so loaded rows start unchanged and GetActionOnSelect
                        // reports only later edits.
                        oi.IsChanged = false;
                        oi.FieldDataType = fo.FieldDataType;
                        this.Overrides.Add(oi);
                    }
                    );
            }

            // Runs after the lock is released and asks for the current values of every listed key.
            fieldValuesResult = FieldValueLookupAsyncService.BeginGetValuesForFields(functionData, Overrides.Select(ov=>ov.Key));

            // Delegate BeginInvoke runs ReadOverrideFieldsValues on a thread-pool thread.
            new Action<IAsyncResult>(ReadOverrideFieldsValues).BeginInvoke(fieldValuesResult, null, null);
        }

        /// <summary>
        /// Applies each returned field value to the item whose Key matches its mnemonic, converted
        /// to that item's FieldDataType. OnListUpdated is called once, after all values are
        /// applied.
        /// </summary>
        private void ReadOverrideFieldsValues(IAsyncResult iar)
        {
            FieldValueLookupAsyncService.EndGetValuesForFields(iar).ToList().ForEach(
                ovv =>
                {
                    // The lock is taken per value, so a rebuild in GetFieldOverrides can
                    // interleave between values; a value whose item is gone is then skipped.
                    lock (_syncObject)
                    {
                        String myValue = ovv.FieldValue;
                        // Values equal to the string "N.A" are skipped, leaving that item's
                        // CurrentValue untouched.
                        if ("N.A" != myValue)
                        {
                            OverrideItemViewModel oi = Overrides.FirstOrDefault(ov => ov.Key == ovv.FieldMnemonic);
                            if (oi != null)
                            {
                                oi.CurrentValue = ovv.GetConvertedFieldValue(oi.FieldDataType);
                            }
                        }
                    }
                });

            this.OnListUpdated();

        }

        #endregion
    }
}
