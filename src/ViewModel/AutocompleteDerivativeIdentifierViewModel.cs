/*
 * A view model for the autocomplete list that plugs into the function builder through
 * IAutocompleteViewModel. Unity fills in its logger, event aggregator, metadata helper and host,
 * and the view binds to the four properties that raise PropertyChanged. It also holds two fixed
 * lists that mix group headings with key/description entries, one for Excel and one for Word. The
 * selection, update and toggle operations of the interface take no action, so the state only
 * changes when the bound properties are set from outside.
 */
using System;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.ViewModel.Controllers;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class AutocompleteDerivativeIdentifierViewModel : BaseViewModel, IAutocompleteViewModel
    {
        /// <summary>
        /// Backing field for Host. It starts as null and is only filled when the container injects
        /// Host.
        /// </summary>
        private IHost _host;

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

        ///<summary>
        /// The Helper that will retrieve MetaData for the Model
        ///</summary>
        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        #region IViewModelContext impl

        /// <summary>
        /// Unity sets this through property injection after the constructor runs, so Host is still
        /// null during construction.
        /// </summary>
        [Dependency]
        public IHost Host
        {
            get { return _host; }
            set { _host = value; }
        }

        #endregion

        /// <summary>
        /// Typed as object[] so that separator view models and KeyDescriptionTuple entries can
        /// share one sequence. Each separator comes just before the group of tuples it labels, so
        /// reordering the entries changes which heading a function appears under.
        /// </summary>
        private object[] ExcelAutocompleteList =
        {
            new AutocompleteListSeparatorViewModel { Text = "COMMONLY USED" },
            new KeyDescriptionTuple {Key = "BDP", Description = "Import a single data point of current or real-time data."},
            new KeyDescriptionTuple {Key = "BDH", Description = "(Talrotro Data History) returns the historical data for a selected security."},
            new KeyDescriptionTuple {Key = "BDS", Description = "Imports a set of data into multiple cells (i.e., cashflows for a bond, description for an equity, or option chain for a security) for a selected security."},
            new AutocompleteListSeparatorViewModel { Text = "OTHER FUNCTIONS" },
            new KeyDescriptionTuple {Key = "BAddPeriods", Description = "Returns a date with a time interval added."},
            new KeyDescriptionTuple {Key = "BCountPeriods", Description = "Returns the number of periods between a Start Date and End Date for a Talrotro Calendar."},
            new KeyDescriptionTuple {Key = "BInterpol", Description = "Interpolate a point based on a set of data that you specify."},
            new KeyDescriptionTuple {Key = "BQR", Description = "Retrieve tick data and comingle it with real-time data."},
            new KeyDescriptionTuple {Key = "BSRCH", Description = "Query Talrotro databases and import data corresponding to searches created on the BB service."},
            new KeyDescriptionTuple {Key = "BTH", Description = "Returns technical analysis and results."},
            new KeyDescriptionTuple {Key = "BView", Description = "Displays the information contained on a Curve Object."},
        };

        /// <summary>
        /// This list has the same heading-then-entries layout but only one group. Its history entry
        /// uses the key "BDH.1pt", and its description limits it to a single date instead of a
        /// range.
        /// </summary>
        private object[] WordAutocompleteList =
        {
            new AutocompleteListSeparatorViewModel { Text = "COMMONLY USED" },
            new KeyDescriptionTuple {Key = "BDP", Description = "Import a single data point of current or real-time data."},
            new KeyDescriptionTuple {Key = "BDH.1pt", Description = "BDH (Talrotro Data History) returns the historical data for a selected security and field, for a single date."},
        };

        /// <summary>
        /// Backing field for SelectedController. It is compared by reference in the setter.
        /// </summary>
        private AutocompleteSelectionController<KeyDescriptionTuple, string> _selectedController;

        public AutocompleteSelectionController<KeyDescriptionTuple, string> SelectedController
        {
            get
            {
                return _selectedController;
            }
            set
            {
                // Returning early when the same controller instance is assigned again means no
                // PropertyChanged is raised, so bindings are not refreshed for no reason.
                if (_selectedController == value)
                {
                    return;
                }
                _selectedController = value;
                // The string must match the property name exactly, or bound views will not pick up
                // the change.
                OnPropertyChanged("SelectedController");
            }
        }

        public void DoSelect(KeyDescriptionTuple kdt)
        {
            // no-op
        }

        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
            // no-op
        }

        [Obsolete]
        public void SetPropertiesInContext(UserActionContext context)
        {
            // no-op
        }

        private string _valueFormatString;

        public string ValueFormatString
        {
            get
            {
                return _valueFormatString;
            }
            set
            {
                // The comparison is ordinal and case-sensitive. For example, "0.00" to "0.00"
                // raises nothing, "N2" to "n2" raises a change, and null to "" also counts as a
                // change because the two are not equal.
                if (string.Equals(_valueFormatString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _valueFormatString = value;
                OnPropertyChanged("ValueFormatString");
            }
        }

        public void Reset(IUserActionContext context)
        {
            // no-op
        }

        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            // no-op
        }

        /// <summary>
        /// Callers get null here, not an action object, so they must check for null before they use
        /// the result.
        /// </summary>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // no-op
            return null;
        }

        /// <summary>
        /// A new empty array is returned on each call, so enumerating the result yields nothing but
        /// never hits a null reference.
        /// </summary>
        public IEnumerable<object> GetCurrentMatches()
        {
            // no-op
            return new object[0];
        }

        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // no-op
        }

        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // no-op
        }

        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // no-op
        }

        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // no-op
        }

        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // no-op
        }

        #region IAutocompleteViewModel implementation

        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            // no-op
        }

        #endregion

        private bool _isAutocompleteVisible;

        /// <summary>
        /// The view binds its visibility to this flag. Setting the same value again raises no
        /// notification.
        /// </summary>
        public bool IsAutocompleteVisible
        {
            get
            {
                return _isAutocompleteVisible;
            }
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

        private IAutocompleteFilterUiViewModel _filterUiViewModel;

        public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
        {
            get
            {
                return _filterUiViewModel;
            }
            set
            {
                // This is a reference comparison, so only assigning a different filter instance
                // notifies the view.
                if (_filterUiViewModel == value)
                {
                    return;
                }
                _filterUiViewModel = value;
                OnPropertyChanged("AutocompleteFilterUiViewModel");
            }
        }
    }
}
