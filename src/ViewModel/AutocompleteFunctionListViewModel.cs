using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <inheritdoc cref="IAutocompleteViewModel" />
    public class AutocompleteFunctionListViewModel : BaseViewModel, IAutocompleteViewModel
    {
        private string _selectedKey;

        private KeyDescriptionTuple _selectedFunction;

        private bool _isSelectViaAction;

        private bool _lastActionWasMoveSelection;

        private IHost _host;

        private ObservableCollection<object> _functions;

        private string _valueFormatString;

        private bool _isAutocompleteVisible;

        private IAutocompleteFilterUiViewModel _autocompleteFilterUiViewModel;

        #region Ctor

        public AutocompleteFunctionListViewModel()
        {
            Functions = new ObservableCollection<object>();
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Logger
        /// </summary>
        [Dependency]
        public IFbLogger Logger { get; set; }

        /// <summary>
        ///     EventAggregator
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        ///     Model Metadata Helper
        /// </summary>
        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        /// <summary>
        ///     Host
        /// </summary>
        [Dependency]
        public IHost Host
        {
            get { return _host; }
            set
            {
                _host = value;
                SetFunctionList();
            }
        }

        /// <summary>
        ///     SelectedFunction
        /// </summary>
        public KeyDescriptionTuple SelectedFunction
        {
            get { return _selectedFunction; }
            set
            {
                if (_selectedFunction == value)
                    return;

                // A selection coming from the bound list (not from Select) is normalised through
                // Select so _selectedKey stays in step, then the editor is told the new display
                // name. Select re-enters this setter with the flag set, so the assignment happens
                // exactly once. A pick in the list arms GetActionOnSelect, as a move by keys does;
                // a selection made in code does not.
                if (!_isSelectViaAction)
                {
                    Select(value);
                    _lastActionWasMoveSelection = true;

                    // Tells the editor which function is now highlighted; DoNothing leaves the
                    // formula text unchanged. Text is null when the selection was cleared.
                    UserActionSender.SendUserAction(EventAggregator, new UserActionData
                    {
                        UserAction = UserActionEnum.DoNothing,
                        Text = SelectedFunction != null ? SelectedFunction.DisplayName : null
                    });
                }
                else
                {
                    _selectedFunction = value;
                    OnPropertyChanged("SelectedFunction");
                }
            }
        }

        /// <inheritdoc/>
        public void DoSelect(KeyDescriptionTuple kdt)
        {
            Select(kdt);
            // Unlike the bound setter path, no user action is sent here; only the selection and
            // the commit flag change.
            _lastActionWasMoveSelection = true;
        }

        /// <summary>
        ///     Holds the list of Metadata/Functions.
        /// </summary>
        public ObservableCollection<object> Functions
        {
            get { return _functions; }
            set
            {
                if (_functions == value)
                    return;

                _functions = value;
                OnPropertyChanged("Functions");
            }
        }

        /// <summary>
        ///     Set any properties with values gathered in the autocomplete context.
        /// </summary>
        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext) { }

        /// <summary>
        ///     Set any properties that with values gathered in the independant context.
        /// </summary>
        [Obsolete]
        public void SetPropertiesInContext(UserActionContext context) { }

        /// <summary>
        ///     A ValueFormatString for some ViewModels. Some ViewModels, such as the Parameter viewmodel (but not parameter
        ///     type viewmodel!) - as the action chain is setting this value.
        /// </summary>
        public string ValueFormatString
        {
            get { return _valueFormatString; }
            set
            {
                if (string.Equals(_valueFormatString, value, StringComparison.Ordinal))
                    return;

                _valueFormatString = value;
                OnPropertyChanged("ValueFormatString");
            }
        }

        /// <summary>
        ///     Reset the selection to the default/reset state.
        /// </summary>
        /// <param name="context">The input action context.</param>
        public void Reset(IUserActionContext context)
        {
            _selectedKey = null;
        }

        /// <summary>
        ///     Move the selection up or down the function list.
        /// </summary>
        /// <param name="action">AutocompleteViewModelAction MoveUp or Movedown</param>
        /// <param name="context">The input action context.</param>
        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            // The selection is found by key rather than by reference, so Reset clearing
            // _selectedKey makes the next move start fresh from the first or last function even if
            // SelectedFunction is still set.
            var kdt = Functions.OfType<KeyDescriptionTuple>().FirstOrDefault(mi => mi.Key == _selectedKey);
            KeyDescriptionTuple selection = null;

            if (kdt != null)
            {
                var index = Functions.IndexOf(kdt);

                // select next/prev - never select a separator
                if (action == AutocompleteViewModelActionEnum.MoveDown)
                {
                    selection = SeekFunction(index, 1);
                }
                else if (action == AutocompleteViewModelActionEnum.MoveUp)
                {
                    selection = SeekFunction(index, -1);
                }
            }
            else if (Functions.Count > 0)
            {
                // else select first/last - Never select a separator
                if (action == AutocompleteViewModelActionEnum.MoveDown)
                {
                    selection = Functions.OfType<KeyDescriptionTuple>().FirstOrDefault();
                }
                else if (action == AutocompleteViewModelActionEnum.MoveUp)
                {
                    selection = Functions.OfType<KeyDescriptionTuple>().LastOrDefault();
                }
            }

            Select(selection);

            UserActionSender.SendUserAction(EventAggregator, new UserActionData
            {
                UserAction = UserActionEnum.DoNothing,
                Text = SelectedFunction != null ? SelectedFunction.DisplayName : null
            });

            _lastActionWasMoveSelection = true;
        }

        /// <summary>Seek an actual function KDT, skip over separators</summary>
        private KeyDescriptionTuple SeekFunction(int currentIndex, int direction)
        {
            var nextPosition = currentIndex;
            // Loop guard prevents spinning forever when the list holds only separators. When at
            // least one function exists the scan wraps around both ends, so it always finds one;
            // with a single function it returns that same function again.
            while (Functions.Any(f => f is KeyDescriptionTuple))
            {
                nextPosition += direction;
                if (nextPosition < 0)
                {
                    // Moving up from the first row wraps to the last row, e.g. with 5 rows index 0
                    // - 1 becomes 4.
                    nextPosition = Functions.Count - 1;
                }
                else if (nextPosition >= Functions.Count)
                {
                    // Moving down past the last row wraps to 0; row 0 is normally a separator, so
                    // the next step lands on row 1.
                    nextPosition = 0;
                }
                if (Functions[nextPosition] is KeyDescriptionTuple)
                {
                    return (KeyDescriptionTuple) Functions[nextPosition];
                }
            }
            return null;
        }

        /// <summary>
        ///     Get a Selection if one has been made and allowed in this context
        /// </summary>
        /// <param name="action">The input action from the source.</param>
        /// <param name="context">The input context from the source</param>
        /// <returns>Selection or null.</returns>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            if (!string.IsNullOrWhiteSpace(action.Text))
            {
                // Typed text picks the first function whose key starts with it, ignoring case;
                // keys are matched, not display names. List order matters, so a common function
                // wins over an other function with the same prefix.
                var match = Functions.OfType<KeyDescriptionTuple>()
                    .FirstOrDefault(kdt => kdt.Key.StartsWith(action.Text, StringComparison.InvariantCultureIgnoreCase));
                if (match != null && match != SelectedFunction)
                {
                    Select(match);
                }
            }

            // A selection is only committed once the user has moved or picked one; a typed prefix
            // match alone also needs this flag, which is never cleared in this class once set.
            if (_lastActionWasMoveSelection && SelectedFunction != null)
            {
                return new AutocompleteActionOnSelect {Selection = SelectedFunction};
            }

            return null;
        }

        /// <summary>
        ///     Get the current matches for decorating the UI
        /// </summary>
        public IEnumerable<object> GetCurrentMatches()
        {
            return new object[] {};
        }

        /// <summary>
        ///     Update the filtering of the matches
        /// </summary>
        /// <param name="action">The input action from the source</param>
        /// <param name="context">The input context from the source.</param>
        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
            if (action.Action == AutocompleteViewModelActionEnum.EditContextChanged &&
                Functions.OfType<KeyDescriptionTuple>().Any())
            {
                // When the edit context changes, the first function (never a separator) is
                // preselected if any exist.
                Select(Functions.OfType<KeyDescriptionTuple>().First());
            }
        }

        /// <summary>
        ///     Toggle state inside/outside autocomplete
        /// </summary>
        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context) { }

        /// <summary>
        ///     Toggle state.
        /// </summary>
        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context) { }

        /// <summary>
        ///     Toggle state between showing/hiding whatever this viewmodel's literal value editor might want to.
        /// </summary>
        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context) { }

        /// <summary>
        ///     Show the extended description for the selected function (if there is one).
        /// </summary>
        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context) { }

        /// <summary>
        ///     The GetViewModelContext method tells the viewmodel to record any information in the viewmodel for reference later.
        /// </summary>
        /// <param name="context">The hintage context object from which to blend the viewmodel context.</param>
        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            // Records the list state for later hint decisions; this list never has a pending
            // lookup, so AcIsPending is always false.
            context.IsAcListVisible = IsAutocompleteVisible;
            context.IsAcListItemSelected = SelectedFunction != null;
            context.AcSelectedKey = SelectedFunction != null ? SelectedFunction.Key : null;
            context.AcIsPending = false;
        }

        /// <summary>Is this Autocomplete visible?</summary>
        public bool IsAutocompleteVisible
        {
            get { return _isAutocompleteVisible; }
            set
            {
                if (_isAutocompleteVisible == value)
                    return;

                _isAutocompleteVisible = value;
                OnPropertyChanged("IsAutocompleteVisible");
            }
        }

        /// <summary>The AutocompleteFilterUiViewModel viewmodel.</summary>
        public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
        {
            get { return _autocompleteFilterUiViewModel; }
            set
            {
                if (_autocompleteFilterUiViewModel == value)
                    return;

                _autocompleteFilterUiViewModel = value;
                OnPropertyChanged("AutocompleteFilterUiViewModel");
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        ///     Sets the Function List relevent to the host
        /// </summary>
        private void SetFunctionList()
        {
            // Rebuilt whenever Host is assigned; Host and MetadataHelper must both be set first or
            // this throws. The list is cleared in place so the bound collection instance stays the
            // same.
            Functions.Clear();
            // Functions marked common for the current hosting app come first under their own
            // separator; a group with no entries adds no separator.
            var functionsFirst = MetadataHelper.Metadata.Functions
                .Where(fmd => fmd.FunctionListVisibilities != null)
                .Where(fmd => fmd.FunctionListVisibilities
                    .Any(flv => flv.Item1 == Host.HostingApp && flv.Item2 == UiListEnum.UiCommon))
                .Select(fmd => new KeyDescriptionTuple
                {
                    Key = fmd.Id,
                    DisplayName = fmd.DisplayName,
                    Description = fmd.ShortDescription
                })
                .ToList();
            if (functionsFirst.Any())
            {
                Functions.Add(new AutocompleteListSeparatorViewModel()
                {
                    Text = "COMMONLY USED FUNCTIONS"
                });
                Functions.AddRange(functionsFirst);
            }

            // A function listed as both common and specific for this host appears in both groups
            // as separate entries with the same key, and key lookups then resolve to the first of
            // them.
            var functionssecond = MetadataHelper.Metadata.Functions
                .Where(fmd => fmd.FunctionListVisibilities != null)
                .Where(fmd => fmd.FunctionListVisibilities
                    .Any(flv => flv.Item1 == Host.HostingApp && flv.Item2 == UiListEnum.UiSpecific))
                .Select(fmd => new KeyDescriptionTuple
                {
                    Key = fmd.Id,
                    DisplayName = fmd.DisplayName,
                    Description = fmd.ShortDescription
                })
                .ToList();
            if (functionssecond.Any())
            {
                Functions.Add(new AutocompleteListSeparatorViewModel()
                {
                    Text = "OTHER FUNCTIONS"
                });
                Functions.AddRange(functionssecond);
            }
        }

        /// <summary>
        ///     Keep separators and only those entries whose function metadata is available
        /// </summary>
        private IEnumerable<object> FilterListByPermissions(IEnumerable<object> objects)
        {
            // Separators are always kept; a function entry survives only if its key still resolves
            // to metadata.
            return objects.Where(o =>
            {
                if (o is AutocompleteListSeparatorViewModel)
                {
                    return true;
                }
                var fmd = o as KeyDescriptionTuple;
                if (fmd != null && MetadataHelper.Metadata.TryGetFunctionMetadata(fmd.Key, out _, false))
                {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        ///     set the display name property on the kdt elements of the given list
        /// </summary>
        private void SetFunctionsDisplayNames(IEnumerable<KeyDescriptionTuple> kdts)
        {
            kdts.ToList().ForEach(kdt =>
            {
                // Entries whose key has no metadata keep their current display name.
                if (MetadataHelper.Metadata.TryGetFunctionMetadata(kdt.Key, out var functionMetadata, false))
                {
                    kdt.DisplayName = functionMetadata.DisplayName;
                }
            });
        }

        /// <summary>
        ///     Select/set the current selection
        /// </summary>
        private void Select(KeyDescriptionTuple functionItem = null)
        {
            // The key is stored before the property is set so MoveSelection and Reset work from
            // the key even during change notifications.
            _selectedKey = functionItem != null ? functionItem.Key : null;

            try
            {
                // Routes the property setter into its else branch, so a programmatic selection
                // updates the bound value and raises change notification without re-entering
                // Select or sending a second user action. The finally resets the flag even if a
                // change handler throws; otherwise every later binding-driven selection would be
                // treated as programmatic.
                _isSelectViaAction = true;
                SelectedFunction = functionItem;
            }
            finally
            {
                _isSelectViaAction = false;
            }
        }

        #endregion
    }
}
