using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.FunctionBuilder.ValueService;

using Microsoft.Practices.Prism;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// This class is the view model for a single instance of AutocompleteList.
    /// It handles a simple list.
    /// </summary>
    public class AutocompleteListViewModel : BaseAutocompleteListViewModel
        , IAutocompleteViewModel
    {
        #region Fields
        /// <summary>
        /// Autocomplete logic uses a time based action object to
        /// allow for backspace deletion flurries.
        /// </summary>
        private readonly TimedAction<Func<IAsyncResult>> _timedAction;
        private readonly object _syncObject = new object();
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// This is the member that was selected upon the last ViewModel.Update,
        /// a key/description, a control command, or a literal value editor selection.
        /// </summary>
        private string _selectedKey;

        /// <summary>
        /// Selected match is the individual item within Matches that is
        /// currently highlighted as a result of Selected Key (SelectedKey).
        /// </summary>
        private KeyDescriptionTupleViewModel _selectedMatch;

        /// <summary>
        /// Default list item is the default item associated to the current display results.
        /// It may be different than Selected Match because nothing in the list may
        /// be selected because of text that does not match any items.
        /// But reverting into the member path by deleting enough characters
        /// should cause the Default List Item to be selected again.
        /// </summary>
        private KeyDescriptionTupleViewModel _defaultItem;
        private bool _isSelectViaAction;
        private bool _lastActionWasMoveSelection;
        private Func<IAsyncResult> _lastSearchFunc;
        /// <summary>
        /// When the user enters edit mode (from toolbar, or alt+v),
        /// this property is set to true
        /// with the assumption that they want to edit a literal value
        /// not a hierarchical token path.
        /// It is set to false upon exit from edit mode.
        /// </summary>
        private bool _isLiteralValueEditorSelected;
        private bool _isMembersFunctionChecked;
        private bool _isBondsFunctionChecked;
        private bool _isOptionsFunctionChecked;
        private bool _isNoneChecked;

        int _concurrency;
        private IAsyncResult _latestSearch;
        private IAutocompleteFilterUiViewModel _autocompleteFilterUiViewModel;

        #endregion Fields

        public AutocompleteListViewModel()
        {
            Matches = new ObservableCollection<object>();
            _timedAction = new TimedAction<Func<IAsyncResult>>
                           {
                               Action = BeginGetDisplayValues,
                               Delay = new TimeSpan(0, 0, 0, 0, 10)
                           };
        }

        /// <summary>
        /// The [Dependency] members are filled by Unity after construction, so they are null inside
        /// the constructor.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency] public IModelMetadataHelper MetadataHelper { get; set; }

        [Dependency] public IFieldValueLookupAsyncService FieldValueLookupAsyncService { get; set; }

        #region Properties

        private AutocompleteValueTypeEnum _autocompleteValueType;
        private bool _shouldShowUniverseFunctions;
        private bool _isCurrentValueColumnVisible;
        private string _displayText;
        private ObservableCollection<object> _matches;
        private string _valueFormatString;
        private bool _isAutocompleteVisible;

        public AutocompleteValueTypeEnum AutocompleteValueType
        {
            get { return _autocompleteValueType; }
            set
            {
                if (_autocompleteValueType == value)
                {
                    return;
                }
                _autocompleteValueType = value;
                OnPropertyChanged("AutocompleteValueType");
            }
        }

        /// <summary>
        /// This is the item selected within the current Matches
        /// for display in the UI. 
        /// It also represents the item for which 
        /// some associated data (help) should be displayed.
        /// If Selectedmatch is null, its associated help
        /// should also lead to a display of help.
        /// </summary>
        public KeyDescriptionTupleViewModel SelectedMatch
        {
            get { return _selectedMatch; }
            set
            {
                if (_selectedMatch == value)
                {
                    return;
                }

                // A change that comes from the view goes through Select, which re-enters this
                // setter with _isSelectViaAction set to true. That inner call stores the value and
                // updates IsSelected on every match. Without this guard the setter would recurse
                // without end.
                if (!_isSelectViaAction)
                {
                    Select(value);

                    // SelectedMatch has already been updated at this point by the re-entrant call
                    // inside Select, so these checks read the new value.
                    _isLiteralValueEditorSelected = SelectedMatch != null
                                                    && (SelectedMatch.Action == KeyDescriptionActionEnum.TripleQuoteEditor);

                    // send a user action on selection
                    if (SelectedMatch != null && SelectedMatch.Action == KeyDescriptionActionEnum.None)
                    {
                        string s = SelectedMatch?.DisplayName;
                        UserActionSender.SendUserAction(EventAggregator
                            , new UserActionData { UserAction = UserActionEnum.DoNothing, Text = s });

                    }
                }
                else
                {
                    _selectedMatch = value;
                    OnPropertyChanged("SelectedMatch");
                    // This path is reached through Select, including the calls from ProcessUpdate.
                    // ProcessUpdate clears this flag again at its end, so a selection made by
                    // automatic reselection does not count as a user move.
                    _lastActionWasMoveSelection = true;
                }
            }
        }

        /// <summary>
        /// Members function option within the function autocomplete.
        /// </summary>
        public bool IsMembersFunctionChecked
        {
            get { return _isMembersFunctionChecked; }
            set
            {
                if (_isMembersFunctionChecked == value)
                {
                    return;
                }
                _isMembersFunctionChecked = value;
                OnPropertyChanged("IsMembersFunctionChecked");
                if (value)
                {
                    UserActionSender.SendUserAction(EventAggregator
                        , new UserActionData
                          {
                              UserAction = UserActionEnum.SelectUniverseFunction,
                              Text = _selectedKey,
                              UniverseFunction = FbUniverseFunctionEnum.Members
                          });
                }
            }
        }

        /// <summary>
        /// Bonds function option within the function autocomplete.
        /// </summary>
        public bool IsBondsFunctionChecked
        {
            get { return _isBondsFunctionChecked; }
            set
            {
                if (_isBondsFunctionChecked == value)
                {
                    return;
                }
                _isBondsFunctionChecked = value;
                OnPropertyChanged("IsBondsFunctionChecked");
                if (value)
                {
                    UserActionSender.SendUserAction(EventAggregator
                        , new UserActionData
                          {
                              UserAction = UserActionEnum.SelectUniverseFunction,
                              Text = _selectedKey,
                              UniverseFunction = FbUniverseFunctionEnum.Bonds
                          });
                }
            }
        }

        /// <summary>
        /// Options function option within the function autocomplete.
        /// </summary>
        public bool IsOptionsFunctionChecked
        {
            get { return _isOptionsFunctionChecked; }
            set
            {
                if (_isOptionsFunctionChecked == value)
                {
                    return;
                }
                _isOptionsFunctionChecked = value;

                OnPropertyChanged("IsOptionsFunctionChecked");
                if (value)
                {
                    UserActionSender.SendUserAction(EventAggregator
                        , new UserActionData
                          {
                              UserAction = UserActionEnum.SelectUniverseFunction,
                              Text = _selectedKey,
                              UniverseFunction = FbUniverseFunctionEnum.Options
                          });
                }
            }
        }

        /// <summary>
        /// None function option within the function autocomplete.
        /// </summary>

        public bool IsNoneChecked
        {
            get { return _isNoneChecked; }
            set
            {
                if (_isNoneChecked == value)
                {
                    return;
                }
                _isNoneChecked = value;

                OnPropertyChanged("IsNoneChecked");


                if (value)
                {
                    UserActionSender.SendUserAction(EventAggregator
                        , new UserActionData
                          {
                              UserAction = UserActionEnum.SelectUniverseFunction,
                              Text = _selectedKey,
                              UniverseFunction = FbUniverseFunctionEnum.None
                          });
                }
            }
        }

        /// <summary>
        /// This property controls whether the list of universe functions
        /// are displayed within the autocomplete.  
        /// This typically represents the fact that the security parameter
        /// is being edited in the function builder.
        /// </summary>
        public bool ShouldShowUniverseFunctions
        {
            get { return _shouldShowUniverseFunctions; }
            set
            {
                if (_shouldShowUniverseFunctions == value)
                {
                    return;
                }
                _shouldShowUniverseFunctions = value;
                OnPropertyChanged("ShouldShowUniverseFunctions");
            }
        }

        /// <summary>
        /// A local variable that in turn controls whether
        /// the current value column is displayed.  The reason
        /// for the local variable is that we need to allow 
        /// for manual reset of the control.
        /// This value is the evaluated state based on matches data.
        /// </summary>
        public bool IsCurrentValueColumnVisible
        {
            get { return _isCurrentValueColumnVisible; }
            set
            {
                if (_isCurrentValueColumnVisible == value)
                {
                    return;
                }
                _isCurrentValueColumnVisible = value;
                OnPropertyChanged("IsCurrentValueColumnVisible");
            }
        }


        /// <summary>
        /// String used to display in the UI to capture the
        /// prevailing context.
        /// </summary>
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                if (string.Equals(_displayText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayText = value;
                OnPropertyChanged("DisplayText");
            }
        }

        public ObservableCollection<object> Matches
        {
            get { return _matches; }
            set
            {
                if (_matches == value)
                {
                    return;
                }
                _matches = value;
                OnPropertyChanged("Matches");
            }
        }

        public void DoSelect(KeyDescriptionTupleViewModel kdt)
        {
            Select(kdt);
            _lastActionWasMoveSelection = true;
        }

        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
            autocompleteContext.IsLiteralValueEditorSelected = _isLiteralValueEditorSelected;
        }

        [Obsolete]
        public void SetPropertiesInContext(UserActionContext context)
        {

        }

        /// <summary>
        /// This is additional data sent down for some cases
        /// to be able to properly format a value. 
        /// For example a date format when navigating a 
        /// date node within a structure (equity squeeze dates).
        /// This is intentionally a string. If the action
        /// is something else, that information can be carried by
        /// the data or Tag or Freight.  A string is written here
        /// and put into whatever carrier may be available.
        /// </summary>
        public string ValueFormatString
        {
            get { return _valueFormatString; }
            set
            {
                if (string.Equals(_valueFormatString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _valueFormatString = value;
                OnPropertyChanged("ValueFormatString");
            }
        }


        #endregion  Properties

        #region IAutocompleteViewModel implementation

        /// <summary>
        /// This is called from the AutocompleteViewModel Update routine.
        /// It allows the viewmodel to reset and clear all data if 
        /// token editing has been canceled or paused with no selected token.
        /// </summary>
        public void Reset(IUserActionContext context)
        {
            // The filter is detached on reset, so a new edit does not keep filtering by an earlier
            // choice, and its change event no longer triggers searches.
            _selectedKey = null;
            AutocompleteFilterUiViewModel = null;

            // reset universe function selection to match context
            if (IsSecurityParameter(context.SelectedToken))
            {
                var paramValueToken = context.SelectedToken as FbParameterValueToken;
                if (paramValueToken != null)
                {
                    SetUniverseFunctionChoice(paramValueToken.UniverseFunction);
                }
            }
        }

        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            // _selectedKey is the key of the last item passed to Select. If that key is no longer
            // in Matches, for example after a refresh, navigation starts again from the first or
            // last item.
            KeyDescriptionTupleViewModel currentMatch = Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(mi => mi.Key == _selectedKey);

            KeyDescriptionTupleViewModel nextMatch = null;
            if (currentMatch != null)
            {
                var index = Matches.IndexOf(currentMatch);
                if (action == AutocompleteViewModelActionEnum.MoveDown)
                {
                    nextMatch = SeekKeyDescriptionTuple(index, 1);
                }
                else if (action == AutocompleteViewModelActionEnum.MoveUp)
                {
                    nextMatch = SeekKeyDescriptionTuple(index, -1);
                }
            }
            else if (Matches.Count > 0)
            {
                // When nothing is selected and at least one item is not the literal value editor,
                // that editor item is left out, so the first MoveDown or MoveUp lands on a real
                // entry. If every item is the editor, the full list is used so that something can
                // still be selected.
                IEnumerable<KeyDescriptionTupleViewModel> filteredList = (SelectedMatch != null || !Matches.OfType<KeyDescriptionTupleViewModel>().Any(m => m.Action != KeyDescriptionActionEnum.TripleQuoteEditor))
                    ? Matches.OfType<KeyDescriptionTupleViewModel>()
                    : Matches.OfType<KeyDescriptionTupleViewModel>().Where(m => m.Action != KeyDescriptionActionEnum.TripleQuoteEditor);
                if (action == AutocompleteViewModelActionEnum.MoveDown)
                {
                    nextMatch = filteredList.FirstOrDefault();
                }
                else if (action == AutocompleteViewModelActionEnum.MoveUp)
                {
                    nextMatch = filteredList.LastOrDefault();
                }
            }

            Select(nextMatch);
            _isLiteralValueEditorSelected = (SelectedMatch != null

                                             && SelectedMatch.Action == KeyDescriptionActionEnum.TripleQuoteEditor);
            if (SelectedMatch != null && SelectedMatch.Action == KeyDescriptionActionEnum.None)
            {
                UserActionSender.SendUserAction(EventAggregator
                    , new UserActionData { UserAction = UserActionEnum.DoNothing, Text = SelectedMatch?.DisplayName });
            }
            _lastActionWasMoveSelection = true;
        }

        private KeyDescriptionTupleViewModel SeekKeyDescriptionTuple(int currentIndex, int direction)
        {
            var nextIndex = currentIndex;
            // The loop stops only by returning. It runs only while Matches holds a tuple, so it
            // cannot spin on a list that holds nothing but separators. Stepping wraps at both
            // ends. In a list of 5 items, a step down from index 4 goes to 0, and a step up from 0
            // goes to 4. If the current item is the only tuple, the loop comes back round to it.
            while (Matches.Any(f => f is KeyDescriptionTupleViewModel))
            {
                nextIndex += direction;
                if (nextIndex < 0)
                {
                    nextIndex = Matches.Count - 1;
                }
                else if (nextIndex >= Matches.Count)
                {
                    nextIndex = 0;
                }
                if (Matches[nextIndex] is KeyDescriptionTupleViewModel)
                {
                    return (KeyDescriptionTupleViewModel)Matches[nextIndex];
                }
            }
            return null;
        }

        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // A selection the user made with the keyboard or by clicking wins over the default
            // item and over any match by text. ProcessUpdate resets this flag after every refresh.
            if (_lastActionWasMoveSelection
                && SelectedMatch != null)
            {
                var result = new AutocompleteActionOnSelect
                             {
                                 Selection = SelectedMatch.Kdt
                                 ,CurrentValue = SelectedMatch.CurrentValue
                             };
                return result;
            }
            // first check to see if the last update even was a selection of item.
            // This will likely be by control or by adorner, so it's safe,
            // but this may need to be changed later.
            // Secondly check to see if we are in a no-exactmatch scenario
            // in which case we should see if something silently
            // would be selected because of text entry.
            if (action.Token != null)
            {
                try
                {
                    if (_defaultItem != null)
                    {
                        var defaultResult = new AutocompleteActionOnSelect
                                     {
                                         Selection = _defaultItem.Kdt
                                         ,CurrentValue = _defaultItem.CurrentValue
                                     };
                        return defaultResult;
                    }

                    // This second lookup runs synchronously on the calling thread. It blocks until
                    // EndGetDisplayValues returns and does not touch Matches.
                    var asyncMethod = MetadataHelper.BeginGetDisplayValuesFunc(action.Token);
                    var asyncResult = asyncMethod();

                    KeyDescriptionTuple defaultItem = null;
                    var displayValuesResult = MetadataHelper.EndGetDisplayValues(asyncResult);
                    // Default results do not come from the typed text, so nothing is chosen from
                    // them and Selection stays null.
                    if (!displayValuesResult.IsDefaultResults)
                    {
                        var lookupResults = displayValuesResult.KeyDescriptionTuples.ToList();
                        defaultItem = lookupResults.FirstOrDefault(kdt => kdt.IsDefaultValue);
                        // Because the literal value editor item has the same name key as regular item,
                        // we need to check fot the action to decide.
                        if (defaultItem == null)
                        {
                            if (_isLiteralValueEditorSelected)
                            {
                                defaultItem = lookupResults.FirstOrDefault(kdt => kdt.Action == KeyDescriptionActionEnum.TripleQuoteEditor);
                            }
                            else
                            {
                                // if nothing else capture "litveditor selected" or default item 
                                // check if we should select a key match.
                                if (lookupResults.Any(kdt => kdt.IsExactMatch))
                                {
                                    defaultItem = lookupResults.FirstOrDefault(kdt => kdt.IsExactMatch);
                                }
                                else
                                {
                                    defaultItem = lookupResults.FirstOrDefault(kdt => kdt.Action != KeyDescriptionActionEnum.TripleQuoteEditor);
                                }
                            }
                        }
                        if (defaultItem != null)
                        {
                            string message = string.Format("=========== AutocompleteListViewModel GetActionOnSelect key={0}", defaultItem.Key);
                            Logger.GetLogger(this).Info(message);
                        }
                    }
                    // defaultItem may still be null here, which gives a result with no selection
                    // rather than a null result.
                    return new AutocompleteActionOnSelect { Selection = defaultItem };
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private void SetIsLiteralValueEditorSelectedFromToken(IFbToken token)
        {
            var parameterKey = token as IFbParameterIdToken;
            if (parameterKey != null)
            {
                _isLiteralValueEditorSelected = parameterKey.IsValueLiteral;
                return;
            }

            var parameterValue = token as IFbParameterValueToken;
            if (parameterValue == null)
            {
                var textToken = token as IFbTextToken;
                if (textToken != null) parameterValue = textToken.Parent as IFbParameterValueToken;
            }

            if (parameterValue != null)
            {
                _isLiteralValueEditorSelected = parameterValue.IsValueLiteral;
                return;
            }

            // in all other cases turn off the editor.
            _isLiteralValueEditorSelected = false;
        }

        public IEnumerable<object> GetCurrentMatches()
        {
            lock (_syncObject)
            {
                // The copy is taken under the lock so callers can enumerate it while the list is
                // rebuilt. The items themselves are shared, not copied.
                return new List<object>(Matches);
            }
        }

        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // A parameter with fewer than two values counts as empty, and universe functions are
            // offered only then. A missing ParameterToken also counts as empty.
            var atEmptyFunctionParam = context.ParameterToken == null 
                                        || context.ParameterToken.Values.Count() < 2;
            // context.FunctionToken is dereferenced only when the selected token is a securities
            // parameter, because && stops at the first false condition.
            ShouldShowUniverseFunctions = IsSecurityParameter(context.SelectedToken)
                                          && context.FunctionToken.FunctionId == "BQL"
                                          && atEmptyFunctionParam;

            // "NONE" appears only in the log message. It is not sent as a search.
            string searchText = action.Token is IFbTextToken ? ((IFbTextToken)action.Token).Text : "NONE";
            if (action.Action == AutocompleteViewModelActionEnum.EditContextChanged
                || action.Action == AutocompleteViewModelActionEnum.Update)
            {
                SetIsLiteralValueEditorSelectedFromToken(action.Token);
            }


            Logger.GetLogger(this).Info("=========== AutocompleteListViewModel search text='{0}' _isLiteralValueEditorSelected={1}"
                                      , searchText, _isLiteralValueEditorSelected);

            // A change of edit context, or a missing token, clears the list and the default item
            // at once, so stale matches never stay visible while a new search is pending.
            if (action.Action == AutocompleteViewModelActionEnum.EditContextChanged
                || action.Token == null)
            {
                Select(null);
                lock (_syncObject)
                {
                    Matches.Clear();
                }
                _defaultItem = null;
            }

            if (action.Token != null)
            {
                try
                {
                    // _concurrency counts searches that have started but not yet finished.
                    // AwaitAsyncUpdate decrements it. It is used only for logging overlap and does
                    // not stop a second search from starting. Only the latest search's results
                    // are applied, so a slower earlier search can't overwrite those of a later one.
                    Interlocked.Increment(ref _concurrency);
                    if (_concurrency > 1)
                    {
                        Logger.GetLogger(this).Info("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!! AutocompleteListViewModel Concurrency={0} for search text = {1}", _concurrency, searchText);
                    }


                    // The search function is stored so that a filter change can run the same
                    // search again without a new token. The search starts once typing pauses.
                    _lastSearchFunc = MetadataHelper.BeginGetDisplayValuesFunc(action.Token);
                    _timedAction.DoTimedAction(_lastSearchFunc);
                }
                catch (Exception ex)
                {
                    Logger.GetLogger(this).ErrorException("Error in AutocompleteListViewModel.Update()", ex);
                }
            }
            else
            {
                // With no token there is nothing for a filter change to rerun.
                _lastSearchFunc = null;
            }
        }

        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
        {
            ToggleUniverseFunctions();

            if (AutocompleteFilterUiViewModel != null)
            {
                AutocompleteFilterUiViewModel.ToggleInsideAutocomplete(action, context);
            }
        }

        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context)
        {
            if (SelectedMatch != null)
            {
                (SelectedMatch.ToggleDoShowExtendedDescriptionCommand).Execute();
            }
        }

        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context)
        {
            Logger.GetLogger(this).Info("=========== AutocompleteListViewModel ToggleLiteralValueEditor");
            // for now I'm going to make this really simple
            // regardless of the last action, we're going to toggle 
            // no matter what.  
            if (_isLiteralValueEditorSelected)
            {
                _isLiteralValueEditorSelected = false;
            }
            else
            {
                _isLiteralValueEditorSelected = true;
            }

            // Update runs again after the toggle so the list is refetched with the new mode. For
            // EditContextChanged and Update actions, Update resets the mode from the token, which
            // can undo this toggle.
            Update(action, context);
            // leave selected alone.
            UserActionSender.SendUserAction(EventAggregator
                , new UserActionData { UserAction = UserActionEnum.DoNothing });
        }

        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Freight is expected to be a pair of item Id and description text. Any other shape is
            // ignored.
            var extendedDescriptionTuple = action.Freight as Tuple<int, string>;
            if (extendedDescriptionTuple != null)
            {
                var kdtvm = Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(kdtviewModel => kdtviewModel.Id == extendedDescriptionTuple.Item1);
                if (kdtvm != null)
                {
                    kdtvm.ExtendedDescription = extendedDescriptionTuple.Item2;
                    Logger.GetLogger(this).Info("=========== AutocompleteListViewModel ShowExtendedDescription was set.");
                }
            }
        }

        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            context.IsAcListVisible = IsAutocompleteVisible;

            context.IsAcListItemSelected = SelectedMatch != null ? true : false;
            context.AcSelectedKey = SelectedMatch != null ? SelectedMatch.Key : null;
            // The list counts as pending while an Update's search waits on the timed action.
            context.AcIsPending = _timedAction.IsRunning;
            context.IsAutocompleteMode = !_isLiteralValueEditorSelected;
        }

        private void BeginGetDisplayValues(Func<IAsyncResult> beginFunc)
        {
            Logger.GetLogger(this).Info("=========== AutocompleteListViewModel BeginGetDisplayValues");
            // beginFunc is called on the caller's thread. Only waiting for its result is moved to
            // a thread-pool thread through the delegate's BeginInvoke.
            var readAsync = beginFunc();
            _latestSearch = readAsync;
            var beginGetDisplayValues = new Action<IAsyncResult>(AwaitAsyncUpdate);
            // AwaitAsyncUpdate runs once, as the invoked method with the lookup's IAsyncResult.
            // There is no completion callback.
            beginGetDisplayValues.BeginInvoke(readAsync, null, null);
        }

        public void AwaitAsyncUpdate(IAsyncResult iar)
        {
            // This runs on a thread-pool thread. The result is sent back to the UI dispatcher
            // because Matches and the bound properties belong to that thread.
            var displayValueResult = MetadataHelper.EndGetDisplayValues(iar);
            if (displayValueResult != null && iar == _latestSearch)
            {
                // Invoke blocks until ProcessUpdate has finished on the UI thread, so the counter
                // below is decremented only after the list is rebuilt. A null result, or that of
                // a search a later one replaced, skips the update but is still counted down.
                _dispatcher.Invoke((Action<DisplayValuesResult>)ProcessUpdate, DispatcherPriority.Normal, displayValueResult);
            }
            // This decrement runs even when the result is null. If EndGetDisplayValues throws, it
            // does not run and the counter stays raised.
            Interlocked.Decrement(ref _concurrency);
        }


        public void ProcessUpdate(DisplayValuesResult dvr)
        {
            Logger.GetLogger(this).Info(String.Format("========= AutocompleteListViewModel ProcessUpdate {0} results", dvr.KeyDescriptionTuples.Count()));
            Select(null);
            lock (_syncObject)
            {
                Matches.Clear();
            }

            DisplayText = dvr.DisplayText;

            // The default item is kept apart from Matches. The filter below leaves it out of the
            // visible list, but GetActionOnSelect can still pick it.
            KeyDescriptionTuple defaultItemTuple = dvr.KeyDescriptionTuples?.FirstOrDefault(kdt => kdt.IsDefaultValue);
            _defaultItem = (defaultItemTuple != null)
                                          ? CreateKeyDescriptionTupleViewModel(defaultItemTuple)
                                          : null;
            AutocompleteValueType = dvr.AutocompleteValueType;

            lock (_syncObject)
            {
                Matches.AddRange(dvr.KeyDescriptionTuples
                                   .Where(kdt =>
                                          {
                                              // The literal value editor item is never filtered
                                              // out, so switching to a literal value is still
                                              // possible when the filter hides every other entry.
                                              // Items already marked as default are always left
                                              // out.
                                              return (!kdt.IsDefaultValue)
                                                     && (kdt.Action == KeyDescriptionActionEnum.TripleQuoteEditor
                                                       || AutocompleteFilterUiViewModel == null
                                                       || (AutocompleteFilterUiViewModel.FilterPredicate(kdt)) == true);
                                          })
                                   .Select(kdt => (CreateKeyDescriptionTupleViewModel(kdt))));

                // A separator holding the header text is put in front of each item that has a
                // header. The items are copied with ToList first because inserting into Matches
                // while enumerating it would throw. IndexOf runs again for each item because
                // earlier inserts move the later items down.
                Matches.OfType<KeyDescriptionTupleViewModel>().Where(m => !String.IsNullOrWhiteSpace(m.Header)).ToList()
                    .ForEach(m =>
                             {
                                 var index = Matches.IndexOf(m);
                                 if (index >= 0)
                                 {
                                     var separator = new AutocompleteListSeparatorViewModel { Text = m.Header };
                                     Matches.Insert(index, separator);
                                 }
                             });
            }

            if (Matches.OfType<KeyDescriptionTupleViewModel>().Any())
            {
                // An automatic selection is made only when no default item exists and the results
                // come from the typed text. In all other cases the list stays unselected after the
                // Select(null) above.
                if ((_defaultItem == null) && (!dvr.IsDefaultResults))
                {
                    // If we're in literalVelue, we don't want to select the member path item.
                    if (_isLiteralValueEditorSelected)
                    {
                        // In literal value mode only the editor item is chosen, even when an item
                        // matches the text exactly. If no editor item exists, this selects null.
                        Select(Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(m => m.Action == KeyDescriptionActionEnum.TripleQuoteEditor));
                    }
                    else if (Matches.OfType<KeyDescriptionTupleViewModel>().Any(m => m.IsExactMatch))
                    {
                        Select(Matches.OfType<KeyDescriptionTupleViewModel>().First(m => m.IsExactMatch));
                    }
                    else
                    {
                        Select(Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(m => m.Action != KeyDescriptionActionEnum.TripleQuoteEditor));
                    }
                }
                IsAutocompleteVisible = true;
                // This is safe only because the enclosing branch guarantees at least one tuple, so
                // First cannot throw.
                Logger.GetLogger(this).Info(String.Format("========= AutocompleteListViewModel ProcessUpdate, First={0} of {1} matches"
                                    , Matches.OfType<KeyDescriptionTupleViewModel>().First().Key, Matches.Count));
                if (!String.IsNullOrWhiteSpace(dvr.SecurityTicker)
                    && Matches.OfType<KeyDescriptionTupleViewModel>().Any(m => m.IsOverride))
                {
                    // A second lookup fills the current value column for override fields.
                    // Visibility is worked out when its values arrive in ReadOverrideFieldsValues,
                    // not here.
                    GetCurrentValuesForOverrides(dvr.SecurityTicker, Matches.OfType<KeyDescriptionTupleViewModel>().Where(m => m.IsOverride).Select(m => m.Key));
                }
                else
                {
                    EvaluateIsCurrentValueColumnVisible();
                }
            }
            else
            {
                IsAutocompleteVisible = false;
                EvaluateIsCurrentValueColumnVisible();
                Logger.GetLogger(this).Info("========= AutocompleteListViewModel ProcessUpdate, NO MATCHES ");
            }
            EventAggregator.GetEvent<UpdateHintDisplayEvent>().Publish(null);
            // Only plain entries, those with no action, are published. Editor and command items
            // are left out.
            EventAggregator.GetEvent<AutocompleteListUpdatedEvent>().Publish(Matches.OfType<KeyDescriptionTupleViewModel>().Where(m => m.Action == KeyDescriptionActionEnum.None).Select(m => m.Key));
            _lastActionWasMoveSelection = false;
        }

        private KeyDescriptionTupleViewModel CreateKeyDescriptionTupleViewModel(KeyDescriptionTuple kdt)
        {
            var result = new KeyDescriptionTupleViewModel(kdt);
            // Container.BuildUp injects the [Dependency] members of each item view model. Items
            // created without it lack those members.
            Container.BuildUp(result);
            return result;
        }
        /// <summary>
        /// This property is set in ProcessUpdate
        /// depending on whether the matches/keyDescriptionTuples are
        /// empty.
        /// Here we actually set the display of macaw view.
        /// </summary>
        public bool IsAutocompleteVisible
        {
            get { return _isAutocompleteVisible; }
            set
            {
                if (_isAutocompleteVisible == value)
                {
                    return;
                }
                _isAutocompleteVisible = value;
                OnPropertyChanged("IsAutocompleteVisible");
            }
        }
        
        public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
        {
            get { return _autocompleteFilterUiViewModel; }
            set
            {
                if (_autocompleteFilterUiViewModel == value)
                {
                    return;
                }
                // The handler is moved from the old filter to the new one so that a filter which
                // has been replaced no longer triggers searches.
                if (_autocompleteFilterUiViewModel != null) _autocompleteFilterUiViewModel.FilterChangedEvent -= AutocompleteFilterUiViewModelOnFilterChangedEvent;
                _autocompleteFilterUiViewModel = value;
                OnPropertyChanged("AutocompleteFilterUiViewModel");
                if (_autocompleteFilterUiViewModel != null) _autocompleteFilterUiViewModel.FilterChangedEvent += AutocompleteFilterUiViewModelOnFilterChangedEvent;
            }
        }

        private void AutocompleteFilterUiViewModelOnFilterChangedEvent(object sender, EventArgs eventArgs)
        {
            if (_lastSearchFunc != null)
            {
                BeginGetDisplayValues(_lastSearchFunc);
            }
        }
        #endregion


        #region Implementation

        /// <summary>
        /// This updates the selected key state as well as indicates
        /// that we are in action requested selection.  This allows us to differentiate
        /// between control selection and selection via the UI or action.
        /// </summary>
        /// <param name="matchItem"></param>
        void Select(KeyDescriptionTupleViewModel matchItem = null)
        {
            // The key is stored before the selection changes, so MoveSelection can find the
            // current item by key even after Matches has been rebuilt.
            _selectedKey = matchItem != null ? matchItem.Key : null;
            try
            {
                // The flag makes the SelectedMatch setter take its plain store path. The finally
                // block clears the flag even when the setter or a property changed handler throws,
                // so later selections from the view are still treated as user selections.
                _isSelectViaAction = true;
                SelectedMatch = matchItem;

                lock (_syncObject)
                {
                    // Each item's IsSelected is set so that exactly the SelectedMatch instance is
                    // true. A null selection clears them all.
                    Matches.OfType<KeyDescriptionTupleViewModel>().ToList().ForEach(m => m.IsSelected = (m == SelectedMatch));
                }
            }
            finally
            {
                _isSelectViaAction = false;
            }
        }

        #region Current Value Adorner as well



        /// <summary>
        /// This is the second async RPC call.
        /// BeginRead is called, and inside the callback we want to 
        /// populate the values into the current value column.
        /// </summary>
        /// <param name="securityTicker"></param>
        /// <param name="fieldIds"></param>
        private void GetCurrentValuesForOverrides(string securityTicker, IEnumerable<string> fieldIds)
        {
            var fieldIdList = fieldIds.ToList();

            var readAsync = FieldValueLookupAsyncService.BeginGetValuesForFields(securityTicker, fieldIdList);
            var readOverrides = new Action<IAsyncResult>(ReadOverrideFieldsValues);
            // There is no completion callback. ReadOverrideFieldsValues runs on a thread-pool
            // thread and calls EndGetValuesForFields itself.
            readOverrides.BeginInvoke(readAsync, null, null);
        }


        private void ReadOverrideFieldsValues(IAsyncResult iar)
        {
            // Thankfully returns with whatever values it has that are good.
            var values = FieldValueLookupAsyncService.EndGetValuesForFields(iar);

            // This runs off the UI thread. It writes CurrentValue on items in Matches under
            // _syncObject. A key that is no longer in Matches, because the list was refreshed
            // meanwhile, is skipped.
            values.ToList().ForEach(ovv =>
                                      {
                                          // Only values other than the exact text "N.A" are shown.
                                          // Any other text is converted using the field's data
                                          // type.
                                          if ("N.A" != ovv.FieldValue)
                                          {
                                              lock (_syncObject)
                                              {
                                                  var match = Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(kdtvm => kdtvm.Key == ovv.FieldMnemonic);
                                                  if (match != null)
                                                  {
                                                      match.CurrentValue = ovv.GetConvertedFieldValue(match.FieldDataType);
                                                  }
                                              }
                                          }
                                      });

            // This is called from the worker thread, so the visibility property and the list
            // updated notification are raised off the UI thread.
            EvaluateIsCurrentValueColumnVisible();
        }

        private void EvaluateIsCurrentValueColumnVisible()
        {
            lock (_syncObject)
            {
                // The column is shown only while the list is visible and at least one item has a
                // current value that is not blank.
                IsCurrentValueColumnVisible = IsAutocompleteVisible
                                             && Matches.OfType<KeyDescriptionTupleViewModel>().Any(m => !(String.IsNullOrWhiteSpace(m.CurrentValue)));
            }
            OnListUpdated();
        }
        #endregion Current Value Adorner

        #region universe functions

        /// <summary>
        /// Check to see if we are within a security parameter.  If true we should
        /// show the universe function options.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private bool IsSecurityParameter(IFbToken token)
        {
            var parameterToken = token as FbParameterToken;
            if (parameterToken != null)
            {
                // The parameter id is compared by exact, case sensitive text.
                return parameterToken.ParameterId == @"Securities";
            }
            var parameterValueToken = token as FbParameterValueToken;

            // For a value token, its parent parameter decides. A value token whose Parameter is
            // null throws here.
            return (parameterValueToken != null && parameterValueToken.Parameter.ParameterId == "Securities");
        }

        /// <summary>
        /// This hits when a universe function button may be selected.
        /// Each hit of alt-f moves on to the next universe function,
        /// a cycle through members, bonds, options and none.
        /// </summary>
        private void ToggleUniverseFunctions()
        {
            if (!ShouldShowUniverseFunctions)
            {
                return;
            }
            
            // Sums the indexes of the checked flags, with index 0 for members, so the sum is the
            // index of the single checked flag. If none are checked the sum is also 0, the same as
            // members. With bonds checked (index 1) the sum is 1. The rule holds only while at
            // most one flag is set, because two checked flags would add together.
            var choice = new []{IsMembersFunctionChecked, IsBondsFunctionChecked, IsOptionsFunctionChecked, IsNoneChecked}
                                .Select((v, i) => v ? i : 0).Sum();
            // largely irrelevant, but a hackey means to make this a careusel
            var carousel = new Action[]{null, SetBonds, SetOptions, SetNone, SetMembers};
            // The carousel is shifted by one, so the current index plus one runs the setter for
            // the next choice. Bonds (1) leads to carousel[2], SetOptions, and none (3) leads to
            // carousel[4], SetMembers. Members, or nothing checked, leads to SetBonds. Slot 0 is
            // never reached because choice is never negative.
            carousel[choice + 1]();
        }

        private void SetMembers()
        {
            IsMembersFunctionChecked = true;
        }

        private void SetBonds()
        {
            IsBondsFunctionChecked = true;
        }

        private void SetOptions()
        {
            IsOptionsFunctionChecked = true;
        }

        private void SetNone()
        {
            IsNoneChecked = true;
        }

        private void SetUniverseFunctionChoice(FbUniverseFunctionEnum universeFunction)
        {
            // This array is ordered none, members, bonds, options, which differs from the order
            // used in ToggleUniverseFunctions. The cast of universeFunction indexes it directly,
            // so both arrays here must follow the enum's numeric order. An enum value outside 0 to
            // 3 throws IndexOutOfRangeException.
            var currentValue = new[] {IsNoneChecked, IsMembersFunctionChecked, IsBondsFunctionChecked, IsOptionsFunctionChecked };
            var universeFunctionsSet = new Action[] {SetNone, SetMembers, SetBonds, SetOptions};

            // if already set optimize
            if (currentValue[(int) universeFunction])
            {
                return;
            }
            // Clearing the backing fields directly raises no PropertyChanged event and sends no
            // user action for the flags being turned off. The setter that follows then sees a
            // change, so it raises its event and sends SelectUniverseFunction for the new choice.
            ClearUniverseFunctionChoice();
            universeFunctionsSet[(int) universeFunction]();
        }

        private void ClearUniverseFunctionChoice()
        {
            // Setting these fields directly, rather than through the properties, keeps an action
            // from being sent for each flag as it is cleared.
            _isNoneChecked = false;
            _isMembersFunctionChecked = false;
            _isBondsFunctionChecked = false;
            _isOptionsFunctionChecked = false;
        }

        #endregion universe functions
        #endregion Implementation
    }
}
