/*
 * Autocomplete view model that edits a time window as a whole number followed by a unit code (min,
 * h, d, w or M). WindowNumber and WindowIdentifierSelectedItem are bound properties. Changing
 * either one rebuilds AutocompleteText, and GetActionOnSelect returns that text as the key to use.
 * Reset parses text from the user action data, or failing that from the edit token, and falls back
 * to 1 and the first unit when parsing fails. It has no match list, so the filtering, update and
 * toggle members of IAutocompleteViewModel do nothing.
 */
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Controls;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class BqrWindowEditorViewModel : BaseViewModel, IAutocompleteViewModel
    {
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public BqrWindowEditorViewModel()
        {
            // The first unit must be selected before SetFromString runs. Setting WindowNumber
            // calls UpdateTextResult, which reads the selected item's Item1 and would throw on
            // null.
            WindowIdentifierItems = new ObservableCollection<Tuple<string, string>>(Items);
            WindowIdentifierSelectedItem = WindowIdentifierItems.First();
            SetFromString(null);
            IsAutocompleteVisible = true;
        }

        /// <summary>
        /// Item1 is the code written into the text and matched when parsing; Item2 is the label.
        /// Matching is case sensitive, so "M" means months and "min" means minutes.
        /// </summary>
        private static readonly Tuple<string, string>[] Items = new[]
        {
            new Tuple<string,string>("min", "Minutes"), 
            new Tuple<string,string>("h", "Hours"), 
            new Tuple<string,string>("d", "Days"), 
            new Tuple<string,string>("w", "Weeks"), 
            new Tuple<string,string>("M", "Months")
        };

        private string _autocompleteText;
        public string AutocompleteText
        {
            get { return _autocompleteText; }

            set
            {
                // string.Equals here compares ordinally, so any difference in case counts as a
                // change.
                if (string.Equals(_autocompleteText, value))
                {
                    return;
                }
                _autocompleteText = value;
                OnPropertyChanged("AutocompleteText");
            }
        }

        /// <summary>
        /// Kept as a double, but written into the text truncated toward zero: 2.7 becomes "2" and
        /// -2.5 becomes "-2".
        /// </summary>
        private double _windowNumber;
        public double WindowNumber
        {
            get { return _windowNumber; }
            set
            {
                if (_windowNumber == value)
                {
                    return;
                }
                _windowNumber = value;
                OnPropertyChanged("WindowNumber");
                UpdateTextResult();
            }
        }

        private ObservableCollection<Tuple<string, string>> _windowIdentifierItems;
        public ObservableCollection<Tuple<string, string>> WindowIdentifierItems
        {
            get { return _windowIdentifierItems; }

            set
            {
                if (_windowIdentifierItems == value)
                {
                    return;
                }
                _windowIdentifierItems = value;
                OnPropertyChanged("WindowIdentifierItems");
            }
        }

        private Tuple<string, string> _windowIdentifierSelectedItem;
        public Tuple<string, string> WindowIdentifierSelectedItem
        {
            get { return _windowIdentifierSelectedItem; }

            set
            {
                if (_windowIdentifierSelectedItem == value)
                {
                    return;
                }
                _windowIdentifierSelectedItem = value;
                OnPropertyChanged("WindowIdentifierSelectedItem");
                UpdateTextResult();
            }
        }

        private void UpdateTextResult()
        {
            // For example, WindowNumber 3 with the ("w", "Weeks") item gives "3w".
            AutocompleteText = $"{(int)WindowNumber}{WindowIdentifierSelectedItem.Item1}";    
        }

        private void SetFromString(string s)
        {
            if (s != null)
            {
                // Group 1 is an optional minus sign and digits; group 2 is the word characters
                // that follow. The pattern is not anchored, so "x-5d" matches "-5d". Because \w
                // also matches digits, "123" backtracks to number "12" and unit "3", which is not
                // in the list and falls back.
                var windowRegex = new Regex("(-?\\d+)(\\w+)");
                Match regxResult = windowRegex.Match(s);
                int num;
                // TryParse rejects a digit run too large for an int, which then takes the fallback
                // path.
                if ((regxResult.Success) &&
                    (regxResult.Groups.Count == 3) &&
                    (Int32.TryParse(regxResult.Groups[1].Captures[0].Value, out num)))
                {
                    // The unit is matched by exact, case-sensitive code. "10min" selects minutes,
                    // but "15m" finds nothing and falls back to 1min.
                    var selWindIdef =
                        WindowIdentifierItems.FirstOrDefault(
                            wii => wii.Item1 == regxResult.Groups[2].Captures[0].Value);

                    if (selWindIdef != null)
                    {
                        // The raw input is stored first. If the number or the unit then differs
                        // from the current one, its setter rebuilds the text in normalized form.
                        // If neither changes, the raw text stays: with 1min current, "01min" is
                        // kept as "01min".
                        AutocompleteText = s;
                        WindowNumber = num;
                        WindowIdentifierSelectedItem = selWindIdef; 
                        return;
                    }
                }
            }
            // Fallback is 1 of the first unit. UpdateTextResult is called explicitly because the
            // setters skip rebuilding when the values are already 1 and the first unit.
            WindowNumber = 1;
            WindowIdentifierSelectedItem = WindowIdentifierItems.First();
            UpdateTextResult();
        }

        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
        }

        /// <summary>
        /// Stored as given; the comparison is ordinal, so only a different string raises a
        /// notification.
        /// </summary>
        private string _valueFormatString;
        public string ValueFormatString
        {
            get
            {
                return _valueFormatString;
            }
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

        /// <summary>
        /// Clears any filter UI first. Text from the user action takes precedence over the edit
        /// token. A null context, or no text in either, resets to the default window.
        /// </summary>
        public void Reset(IUserActionContext context)
        {
            AutocompleteFilterUiViewModel = null;
            if (context != null && context.UserActionData != null && context.UserActionData.Text != null)
            {
                SetFromString(context.UserActionData.Text);
            }
            else if (context != null && context.EditToken != null && context.EditToken.Text != null)
            {
                SetFromString(context.EditToken.Text);
            }
            else
            {
                SetFromString(null);
            }
        }

        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
        }

        /// <summary>
        /// The action and context are ignored; the result is always UseKey with the current
        /// AutocompleteText, e.g. "3w".
        /// </summary>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            var result = new AutocompleteActionOnSelect()
            {
                Selection = new KeyDescriptionTuple()
                {
                    Action = KeyDescriptionActionEnum.UseKey,
                    Key = AutocompleteText
                }
            };
            return result;
        }

        /// <summary>
        /// Empty because this editor has no candidate list.
        /// </summary>
        public IEnumerable<object> GetCurrentMatches()
        {
            return new object[] { };
        }

        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
        }

        #region Toggles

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

        #endregion

        #region Begin Block:  Help Text

        /// <summary>
        /// Fills in the context for this view model.
        /// </summary>
        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            // Hides the autocomplete list, marks nothing as selected and supplies a fixed hint
            // pointing to the edit panel.
            context.IsAcListVisible = false;
            context.IsAcListItemSelected = false;
            context.AcSpecificHintText = @"Edit the BQR time window in the panel below.";
        }

        #endregion End Block:  Help Text

        /// <summary>
        /// Set to true in the constructor; nothing else in this class changes it.
        /// </summary>
        private bool _isAutocompleteVisible;

        /// <summary>
        /// Whether the autocomplete is visible or in the process of becoming visible or hiding...i.e. is the ShowOrHide
        /// animation running?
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

        private IAutocompleteFilterUiViewModel _autocompleteFilterUiViewModel;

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
    }
}
