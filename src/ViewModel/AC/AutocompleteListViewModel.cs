using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Microsoft.Practices.Prism;
using System.Collections.Generic;
using System;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Tuples;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AC
{
    /// <summary>
    /// View model for auto-complete lists.
    /// </summary>
    public class AutocompleteListViewModel : BaseAutocompleteListViewModel, IAutocompleteListViewModel
    {
        private ISearchService _searchService;
        private IEventAggregator _eventAggregator;
        private KeyDescriptionTupleViewModel _selectedMatch;
        private string _displayText;
        private bool _isShowColumnHeaders;
        private IAutocompleteDelegate _autocompleteDelegate;
        private ObservableCollection<object> _matches;
        /// <summary>
        /// The dispatcher of the thread that built this object; search results are marshalled back
        /// to it, because Matches is bound to the UI.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private bool _isCurrentValueColumnVisible;
        private int _searchVersion;

        public AutocompleteListViewModel()
        {
            Matches = new ObservableCollection<object>();
            // A no-op delegate, so the Autocomplete* methods never have to check for null.
            AutocompleteDelegate = new DummyAutocompleteDelegate();
        }

        [Dependency]
        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
            set
            {
                if (ReferenceEquals(_eventAggregator, value))
                {
                    return;
                }
                _eventAggregator = value;
                OnPropertyChanged("EventAggregator");
            }
        }

        public ISearchService SearchService
        {
            get { return _searchService; }
            set
            {
                if (!ReferenceEquals(value, _searchService))
                {
                    _searchService = value;
                    OnPropertyChanged("SearchService");
                    // Results from the previous service are cleared so that old matches cannot be
                    // selected.
                    Matches.Clear();
                    SelectedMatch = null;
                }
            }
        }

        /// <summary>
        /// The match that is currently selected.
        /// </summary>
        public KeyDescriptionTupleViewModel SelectedMatch
        {
            get { return _selectedMatch; }
            set
            {
                if (ReferenceEquals(_selectedMatch, value)) { return; }
                _selectedMatch = value;
                OnPropertyChanged("SelectedMatch");
            }
        }

        /// <summary>
        /// The text to show in the UI for display text. For instance, in historical value picker,
        /// this is where the user types the number of contracts to back, etc.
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

        /// <summary>
        /// If this is true, show the column headers in the autocomplete list.
        /// </summary>
        public bool IsShowColumnHeaders
        {
            get { return _isShowColumnHeaders; }
            set
            {
                if (_isShowColumnHeaders == value)
                    return;
                _isShowColumnHeaders = value;
                OnPropertyChanged("IsShowColumnHeaders");
            }
        }

        /// <summary>
        /// Autocomplete calls in to here for actual functionality. This abstraction is to allow
        /// for autocomplete lists to react in different ways to these common autocomplete ui functions.
        /// If nothing is set in here, a "dummy" autocomplete delegate is put in its place and does nothing.
        /// </summary>
        public IAutocompleteDelegate AutocompleteDelegate
        {
            get { return _autocompleteDelegate; }
            set
            {
                if (ReferenceEquals(_autocompleteDelegate, value))
                {
                    return;
                }
                _autocompleteDelegate = value;
                OnPropertyChanged("AutocompleteDelegate");
            }
        }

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
        /// Current contents of the autocomplete list.
        /// </summary>
        public ObservableCollection<object> Matches
        {
            get { return _matches; }
            set
            {
                if (ReferenceEquals(_matches, value)) { return; }
                _matches = value;
                OnPropertyChanged("Matches");
            }
        }

        /// <summary>
        /// Asynchronously performs a search.
        /// </summary>
        /// <see cref="ISearchService"/>
        /// <param name="searchString">The search string to submit to the SearchService.</param>
        /// <param name="settings">Dictionary of strings to values that give clues to the search parameters. Refer to <see cref="TransitionStateMachineViewModel"/>
        ///                        for the possible settings that can be included for the <see cref="AutocompleteListViewModel"/>.
        /// </param>
        public void Search(string searchString, Dictionary<string, object> settings = null)
        {
            if (searchString == null) { throw new ArgumentNullException("searchString"); }

            if (SearchService != null)
            {
                // Asks for every match; a "MaxCount" setting limits the list afterwards on the UI
                // thread.
                var searchVersion = ++_searchVersion;
                var t = SearchService.GetMatchingEntriesAsync(searchString, int.MaxValue, settings);
                t.ContinueWith(t1 =>
                {
                    // Reading Result rethrows any fault from the search inside this continuation,
                    // and the list is then left as it was.
                    var k = t1.Result;

                    Action<IEnumerable<KeyDescriptionTuple>> add = tuples =>
                    {
                        if (searchVersion != _searchVersion) { return; }
                        Matches.Clear();

                        int maxCount = int.MaxValue;
                        if (settings != null)
                        {
                            // MaxCount counts only real entries; the separators inserted below
                            // come on top of it.
                            settings.TryGetValue<string, int>("MaxCount", ref maxCount);
                        }

                        var matches = tuples.Select(kdt => new KeyDescriptionTupleViewModel(kdt)).Take(maxCount);
                        Matches.AddRange(matches);

                        // The list is copied first because inserting into Matches while still
                        // walking it would break the enumeration.
                        var headers = Matches.OfType<KeyDescriptionTupleViewModel>().Where(m => !string.IsNullOrWhiteSpace(m.Header)).ToList();
                        headers.ForEach(m =>
                        {
                            int index = Matches.IndexOf(m);
                            if (index >= 0)
                            {
                                var separator = new AutocompleteListSeparatorViewModel { Text = m.Header };
                                // Inserting at the entry's index puts the header directly above
                                // it. Every entry with a header gets its own separator, even when
                                // neighbouring entries share the same header.
                                Matches.Insert(index, separator);
                            }

                        });

                        // Preselection order: the StateMoveNext entry if asked for, then the first
                        // other entry, then the default value entry.
                        bool selectAcMoveNext = false;
                        if (settings != null && settings.ContainsKey("SelectAcMoveNext"))
                        {
                            var setting = settings["SelectAcMoveNext"];
                            if (setting is bool) { selectAcMoveNext = (bool) setting; } 
                        }
                        
                        if (selectAcMoveNext)
                        {
                            // If no entry matches this selects null, and the next step then
                            // applies.
                            Select(Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(kdt => kdt.Action == KeyDescriptionActionEnum.StateMoveNext));
                        }

                        // This can also keep a selection from an earlier search when that object
                        // is still present, because Select does not clear SelectedMatch first.
                        if (SelectedMatch == null || !Matches.Contains(SelectedMatch))
                        {
                            Select(Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(kdt => kdt.Action != KeyDescriptionActionEnum.StateMoveNext));
                        }

                        if (SelectedMatch == null)
                        {
                            Select(Matches.OfType<KeyDescriptionTupleViewModel>().FirstOrDefault(kdt => kdt.IsDefaultValue));
                        }

                        OnListUpdated();
                    };

                    // The call blocks this worker thread until the list has been rebuilt on the UI
                    // thread.
                    _dispatcher.Invoke(DispatcherPriority.Normal, add, k);
                });

                // Start() throws if the search service returned a task that had already started,
                // so it must hand back a task that has not started.
                t.Start();
            }
        }

        /// <summary>
        /// Moves the current selection up or down in the autocomplete list.
        /// </summary>
        /// <param name="increment"></param>
        public void MoveSelection(int increment)
        {
            // Any increment other than 1 is either 1 or -1
            increment = increment > 0 ? 1 : -1;

            // If nothing is selected, IndexOf gives -1, so moving down starts at 0 and moving up
            // starts at -2.
            if (Matches.Any())
            {
                // Get the next index. If negative, loop around to the end, if past the end, start at the beginning.

                var startingIndex = (Matches.IndexOf(SelectedMatch) + increment) % Matches.Count;

                // Beginning match to fall back to if there is nothing else selectable in the matches list.
                KeyDescriptionTupleViewModel bestMatch = null;

                // Search for a value that is not null (separator) and not other things that shouldn't be selected by default.
                for (int i = 0; i < Matches.Count && bestMatch == null; i++)
                {
                    // The C# remainder keeps the sign of the left side, so a negative index is
                    // forced to the last item. For example, with 5 items and an index of -2, the
                    // search goes to 4.
                    var searchIndex = (startingIndex + i*increment)%Matches.Count;
                    if (searchIndex < 0)
                    {
                        searchIndex = Matches.Count - 1;
                    }

                    // A separator casts to null, so the loop moves past it to the next entry.
                    bestMatch = Matches[searchIndex] as KeyDescriptionTupleViewModel;
                }

                // If the list holds only separators, this clears the selection.
                Select(bestMatch);
            }
        }

        /// <summary>
        /// Make this tuple the selected match.
        /// </summary>
        /// <param name="kdt"></param>
        public void DoSelect(KeyDescriptionTupleViewModel kdt)
        {
            Select(kdt);
        }

        /// <summary>
        /// Make this view model the currently selected match.
        /// </summary>
        /// <param name="kdtvm"></param>
        private void Select(KeyDescriptionTupleViewModel kdtvm)
        {
            // Sets the IsSelected flag on every entry so that exactly one entry, or none when
            // kdtvm is null, shows as selected.
            Matches.OfType<KeyDescriptionTupleViewModel>().ForEach(m => m.IsSelected = ReferenceEquals(m, kdtvm));
            SelectedMatch = kdtvm;
        }

        public void AutocompleteSelect()
        {
            AutocompleteDelegate.AutocompleteSelect();
        }

        public void AutocompleteMoveOn()
        {
            AutocompleteDelegate.AutocompleteMoveOn();
        }

        public void AutocompleteMoveBack()
        {
            AutocompleteDelegate.AutocompleteMoveBack();
        }

        public void AutocompleteEscape()
        {
            AutocompleteDelegate.AutocompleteEscape();
        }

        public void AutocompleteSaveAndExit()
        {
            AutocompleteDelegate.AutocompleteSaveAndExit();
        }

    }

    /// <summary>
    /// Common  functionality that is shared among autocomplete derived autocompletes like
    /// <see cref="AutocompleteDateViewModel">AutocompleteDateViewModel</see> and
    /// 2.0's main autocomplete list. We need this to add in access to this behavior.
    /// These intent is to do nothing so that the user can override common autocomplete
    /// functionality and otherwise not have any errors.
    /// </summary>
    public class DummyAutocompleteDelegate : IAutocompleteDelegate
    {
        /// <summary>
        /// The no-op delegate used when no real delegate is set; every action is ignored.
        /// </summary>
        public void AutocompleteEscape()
        {
        }

        public void AutocompleteMoveBack()
        {
        }

        public void AutocompleteMoveOn()
        {
        }

        public void AutocompleteSelect()
        {
        }

        public void AutocompleteSaveAndExit()
        {
        }

    }
}
