/*
 * Coordinates three sub-panels of an autocomplete popup: a field match list, a per-value overrides
 * list and a field format editor, with three visibility flags selecting which one is active.
 * Navigation calls such as MoveSelection, Update and GetCurrentMatches are forwarded to whichever
 * panel GetVisibleViewModel picks, checked in the order field list, overrides, format. Reset
 * should run before use, since it shows the field list and resets all three child view models with
 * the same context. Switching panels carries state across: the selected match's key goes to the
 * overrides list and its data type goes to the format editor. The child view models, logger, event
 * aggregator and host are supplied through Unity property injection.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;
using Unity;

using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class AutocompleteFieldListViewModel : BaseViewModel, IAutocompleteViewModel
    {
        #region Fields

        /// <summary>
        /// The three visibility flags are meant to have at most one set at a time; the toggle and
        /// Reset clear the panel being left, and GetVisibleViewModel checks them in field list,
        /// overrides, format order.
        /// </summary>
        private bool _isFieldFormatVisible;

        private bool _isOverridesListVisible;

        private bool _isAutocompleteListVisible;

        private AutocompleteListViewModel _autocompleteListVM;

        private AutocompleteOverrideListViewModel _overridesListVM;

        private AutocompleteFieldFormatViewModel _autocompleteFieldFormatVM;

        /// <summary>
        /// Whether the current parameter supports per-value overrides; it is set from the parameter
        /// token in Reset and read by the toggle to decide whether the overrides panel is one of
        /// its steps.
        /// </summary>
        private bool _isOverridesListAvailable;

        private bool _isButtonPanelVisible;

        private string _valueFormatString;

        private bool _isAutocompleteVisible;

        private IAutocompleteFilterUiViewModel _autocompleteFilterUiViewModel;

        #endregion

        [Dependency]
        public IFbLogger Logger { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Gets or sets the model metadata helper.
        /// </summary>
        /// <value>
        /// The model metadata helper.
        /// </value>
        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        [Dependency]
        public IHost Host { get; set; }

        /// <summary>
        /// The setters of the injected child view models compare by reference and raise change
        /// notification only when a different instance is assigned.
        /// </summary>
        [Dependency]
        public AutocompleteListViewModel AutocompleteListVm
        {
            get { return _autocompleteListVM; }
            set
            {
                if (_autocompleteListVM == value)
                {
                    return;
                }
                _autocompleteListVM = value;
                OnPropertyChanged("AutocompleteListVm");
            }
        }

        [Dependency]
        public AutocompleteOverrideListViewModel OverridesListVm
        {
            get { return _overridesListVM; }
            set
            {
                if (_overridesListVM == value)
                {
                    return;
                }
                _overridesListVM = value;
                OnPropertyChanged("OverridesListVm");
            }
        }
        
        [Dependency]
        public AutocompleteFieldFormatViewModel AutocompleteFieldFormatVm
        {
            get { return _autocompleteFieldFormatVM; }
            set
            {
                if (_autocompleteFieldFormatVM == value)
                {
                    return;
                }
                _autocompleteFieldFormatVM = value;
                OnPropertyChanged("AutocompleteFieldFormatVm");
            }
        }

        /// <summary>
        /// Every change, on or off, publishes UpdateHintDisplayEvent with a null payload so the
        /// hint display can refresh for the new panel.
        /// </summary>
        public bool IsAutocompleteListVisible
        {
            get { return _isAutocompleteListVisible; }
            set
            {
                if (_isAutocompleteListVisible == value)
                {
                    return;
                }
                _isAutocompleteListVisible = value;
                OnPropertyChanged("IsAutocompleteListVisible");
                EventAggregator.GetEvent<UpdateHintDisplayEvent>().Publish(null);
            }
        }

        /// <summary>
        /// Turning the overrides panel on resets it with no context, after copying the selected
        /// field key from the match list; turning it off does nothing beyond change notification.
        /// </summary>
        public bool IsOverridesListVisible
        {
            get { return _isOverridesListVisible; }
            set
            {
                if (_isOverridesListVisible == value)
                {
                    return;
                }
                _isOverridesListVisible = value;
                OnPropertyChanged("IsOverridesListVisible");
                if (_isOverridesListVisible)
                {
                    ResetTheOverridesVm(null);
                }
            }
        }

        public bool IsOverridesListAvailable
        {
            get { return _isOverridesListAvailable; }
            set
            {
                if (_isOverridesListAvailable == value)
                {
                    return;
                }
                _isOverridesListAvailable = value;
                OnPropertyChanged("IsOverridesListAvailable");
            }
        }

        public bool IsButtonPanelVisible
        {
            get { return _isButtonPanelVisible; }
            set
            {
                if (_isButtonPanelVisible == value)
                {
                    return;
                }
                _isButtonPanelVisible = value;
                OnPropertyChanged("IsButtonPanelVisible");
            }
        }

        /// <summary>
        /// Only the false-to-true transition does extra work: the format editor receives the data
        /// type of the selected match, if any, and the hint display is refreshed. Hiding the panel
        /// only raises change notification.
        /// </summary>
        public bool IsFieldFormatVisible
        {
            get { return _isFieldFormatVisible; }
            set
            {
                if (_isFieldFormatVisible == value)
                {
                    return;
                }
                var origValue = _isFieldFormatVisible;
                _isFieldFormatVisible = value;
                OnPropertyChanged("IsFieldFormatVisible");

                if ((origValue == false) && (_isFieldFormatVisible))
                {
                    if (AutocompleteListVm.SelectedMatch != null)
                    {
                        AutocompleteFieldFormatVm.FieldDataType = AutocompleteListVm.SelectedMatch.FieldDataType;
                    }

                    EventAggregator.GetEvent<UpdateHintDisplayEvent>().Publish(null);
                }
            }
        }
        
        /// <summary>
        /// Availability is derived from the hosting application rather than stored, and is true
        /// only for the two listed hosts. The setter keeps nothing and raises change notification
        /// only when the given value differs from the computed one.
        /// </summary>
        public bool IsFieldFormatAvailable
        {
            get { return (Host.HostingApp == HostingAppEnum.Bb || Host.HostingApp == HostingAppEnum.MarketsDesktop); }
            set
            {
                if (IsFieldFormatAvailable == value)
                {
                    return;
                }
                OnPropertyChanged("IsFieldFormatAvailable");
            }
        }

        /// <summary>
        /// Records which sub-panel is shown, using the same priority as GetVisibleViewModel; when
        /// no flag is set, the context's Subdisplay is left as it was.
        /// </summary>
        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
            if (IsAutocompleteListVisible)
            {
                autocompleteContext.Subdisplay = AutocompleteSubdisplayEnum.AcFields;
            }
            else if (IsOverridesListVisible)
            {
                autocompleteContext.Subdisplay = AutocompleteSubdisplayEnum.AcOverrides;
            }
            else if (IsFieldFormatVisible)
            {
                autocompleteContext.Subdisplay = AutocompleteSubdisplayEnum.AcFieldFormat;
            }
        }

        public void SetPropertiesInContext(UserActionContext context)
        {
        }

        /// <summary>
        /// Because the comparison is ordinal, a change of letter case alone counts as a new value
        /// and raises notification.
        /// </summary>
        public string ValueFormatString
        {
            get { return _valueFormatString; }
            set
            {
                if (String.Equals(_valueFormatString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _valueFormatString = value;
                OnPropertyChanged("ValueFormatString");
            }
        }

        /// <summary>
        /// Hides the format and overrides panels before showing the field list, so that afterwards
        /// only the field list is active. Hiding overrides here does not trigger its reset.
        /// </summary>
        public void Reset(IUserActionContext context)
        {
            IsFieldFormatVisible = false;
            IsOverridesListVisible = false;
            IsAutocompleteListVisible = true;
            // Without a parameter token, the previous overrides availability is kept.
            if (context.ParameterToken != null)
            {
                IsOverridesListAvailable = context.ParameterToken.IsPerValueOverrides;
            }

            AutocompleteListVm.Reset(context);
            OverridesListVm.Reset(context);
            AutocompleteFieldFormatVm.Reset(context);

            // Computed last so it reflects the availability just read from the token. For example,
            // a parameter without per-value overrides under a host without format support leaves
            // the button panel hidden.
            IsButtonPanelVisible = IsOverridesListAvailable || IsFieldFormatAvailable;
        }

        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            GetVisibleViewModel().MoveSelection(action, context);
        }

        /// <summary>
        /// Queries all three children regardless of which one is visible and merges their answers:
        /// the selection from the field list, the overrides and current value from the overrides
        /// list, and the format string and data type from the format editor only when the host
        /// supports formatting.
        /// </summary>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // The field list result may be null, hence the null-conditional on its Selection; the
            // overrides result is read directly.
            var acListAction = AutocompleteListVm.GetActionOnSelect(action, context);
            var overridesListAction = OverridesListVm.GetActionOnSelect(action, context);
            var autocompleteFieldFormatAction = AutocompleteFieldFormatVm.GetActionOnSelect(action, context);
            var ret = new AutocompleteActionOnSelect
            {
                Selection = acListAction?.Selection,
                Overrides = overridesListAction.Overrides,
                CurrentValue = overridesListAction.CurrentValue
            };
            if (IsFieldFormatAvailable)
            {
                ret.FormatString = autocompleteFieldFormatAction.FormatString;
                ret.FieldDataType = autocompleteFieldFormatAction.FieldDataType;
            }

            return ret;
        }

        public IEnumerable<object> GetCurrentMatches()
        {
            return GetVisibleViewModel().GetCurrentMatches();
        }

        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
            GetVisibleViewModel().Update(action, context);
        }

        /// <summary>
        /// The toggle steps through the panels: field list, then overrides if available, then
        /// format if available, then back to the field list. Each step clears the flag of the
        /// panel it leaves, so only the newly shown panel is active in the visible-panel checks.
        /// </summary>
        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Trace with overrides and format both available: the field list moves to overrides
            // here, overrides moves to format in the third branch, and format moves back to the
            // field list in the last branch. If the field list is shown and neither panel is
            // available, the last branch runs and leaves the field list shown.
            if (IsAutocompleteListVisible && IsOverridesListAvailable)
            {
                // If both flags were already set, this branch does nothing.
                if (IsOverridesListVisible == false)
                {
                    // Setting the flag already resets the overrides list with no context; the
                    // explicit call then resets it again with the user's context.
                    IsOverridesListVisible = true;
                    ResetTheOverridesVm(context);
                    // Cleared after the overrides panel is shown; clearing it publishes the hint
                    // refresh event.
                    IsAutocompleteListVisible = false;
                }
            }
            else if (IsAutocompleteListVisible && IsFieldFormatAvailable)
            {
                // Reached only when overrides are unavailable. Showing format and then hiding the
                // list publishes the hint refresh event once for each of the two changes.
                IsFieldFormatVisible = true;
                IsAutocompleteListVisible = false;
            }
            else if (IsOverridesListVisible)
            {
                IsOverridesListVisible = false;
                if (IsFieldFormatAvailable)
                {
                    IsFieldFormatVisible = true;
                }
                else
                {
                    IsAutocompleteListVisible = true;
                }
            }
            else
            {
                IsFieldFormatVisible = false;
                IsAutocompleteListVisible = true;
            }
        }

        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context)
        {
            GetVisibleViewModel().ToggleShowMore(action, context);
        }

        /// <summary>
        /// Forwards the action to the visible panel through Update, then sends a DoNothing user
        /// action through the event aggregator.
        /// </summary>
        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context)
        {
            Logger.GetLogger(this).Info("=========== AutocompleteFieldListViewModel ToggleLiteralValueEditor");
            Update(action, context);
            UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.DoNothing });
        }

        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            GetVisibleViewModel().GetViewModelContext(context);
        }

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
                _autocompleteFilterUiViewModel = value;
                OnPropertyChanged("AutocompleteFilterUiViewModel");
            }
        }

        /// <summary>
        /// Returns null when no flag is set. The forwarding methods call members on the result
        /// directly, so they rely on Reset or the toggle having shown a panel first.
        /// </summary>
        private IAutocompleteViewModel GetVisibleViewModel()
        {
            if (IsAutocompleteListVisible)
            {
                return AutocompleteListVm;
            }
            if (IsOverridesListVisible)
            {
                return OverridesListVm;
            }
            if (IsFieldFormatVisible)
            {
                return AutocompleteFieldFormatVm;
            }
            return null;
        }

        /// <summary>
        /// Stores the key of the selected match in the overrides list's FieldIdSelectedInList; with
        /// no selection, the previous key stays. Reset(null) runs in every case, after
        /// Reset(context) when a context is given.
        /// </summary>
        private void ResetTheOverridesVm(IUserActionContext context)
        {
            if (AutocompleteListVm.SelectedMatch != null)
            {
                OverridesListVm.FieldIdSelectedInList = AutocompleteListVm.SelectedMatch.Key;
            }
            if (context != null)
            {
                OverridesListVm.Reset(context);
            }
            OverridesListVm.Reset(null);
        }
    }
}
