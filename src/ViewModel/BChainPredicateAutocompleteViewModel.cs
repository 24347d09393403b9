/*
 * Drives the autocomplete pane used while a filter predicate is being edited. It subscribes to
 * predicate-element token events, chooses the search service that feeds the shared autocomplete
 * list from the token's kind, publishes a hint text, and runs a search with the token's text as
 * the filter. Reset stores the function's ChainType parameter, and later field searches pass it
 * along. When a match or date is accepted, it is published back as the new text for the terminal
 * node remembered from the last search. Navigation keys go to the list, and back, escape and enter
 * are sent on as user actions. The event subscription is made only when EventAggregator is
 * injected, so that property must be set before token events can reach this view model.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Antlr4.Runtime.Tree;
    using Talrotro.FunctionBuilder.Common.Enumerations;
    using Talrotro.FunctionBuilder.Common.Interfaces;
    using Talrotro.FunctionBuilder.Common.Tuples;
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.Services.BChain;
    using Talrotro.FunctionBuilder.Services.BChain.Enumerations;
    using Talrotro.FunctionBuilder.UI.Data;
    using Talrotro.FunctionBuilder.UI.Enumerations;
    using Talrotro.FunctionBuilder.UI.Events;
    using Talrotro.FunctionBuilder.UI.Hintage;
    using Talrotro.FunctionBuilder.UI.UserInput;
    using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
    using Talrotro.FunctionBuilder.UI.ViewModel.AC;
    using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using Unity;

    /// <summary>
    /// View Model for BChain parameter.
    /// </summary>
    public class BChainPredicateAutocompleteViewModel : BaseViewModel, IAutocompleteViewModel, IAutocompleteDelegate
    {
        /// <summary>
        /// Matches any whitespace, hyphen, plus sign or period. AcceptAutocomplete wraps a chosen
        /// key in single quotes when the key contains one of these, so my field becomes 'my field'
        /// while Amount is inserted unchanged. The field is static, so all instances share it.
        /// </summary>
        private static Regex _punctuationRegex = new Regex(@"[\s\-\+\.]");
        /// <summary>
        /// Captures the dispatcher of the thread that constructs this view model. SetupFieldValueUi
        /// uses it to run the second stage of the field-value setup back on that thread after the
        /// field lookup task completes.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Terminal node that the current list search was started for. It is set by the event
        /// handler and by SetupFieldValueUi, and AcceptAutocomplete sends it with the replacement
        /// text so the receiver knows which token to overwrite. It keeps its old value until
        /// another search replaces it.
        /// </summary>
        private ITerminalNode _currentTerminalNode;
        private IEventAggregator _eventAggregator;
        private AC.AutocompleteListViewModel _autocompleteListVm;
        /// <summary>
        /// Chain type read by GetChainType, with double quotes stripped. It stays null until Reset
        /// finds a non-blank ChainType parameter, and a later blank value does not clear it.
        /// </summary>
        private string _chainType;
        private ISearchService _bChainFieldsService;
        private ISearchService _bqlRelationalOperatorsService;
        private ISearchService _bqlLogicalOperatorsService;
        private ISearchService _bqlEqualityValuesService;
        private ISearchService _bqlDefaultValuesService;
        private ISearchService _bqlEnumeratedFieldValueService;
        private BChainPredicateAutocompleteDisplayEnum _boardAutocompleteDisplay;
        private bool _hasErrors;
        private string _messages;
        private DateTime? _selectedDate;
        private IAutocompleteFilterUiViewModel _autocompleteFilterUiVm;
        private bool _isAutocompleteVisible;
        private string _valueFormatString;

        /// <summary>
        /// Everything is supplied after construction through the Unity property injection marked by
        /// the Dependency attributes below. The event subscription therefore only starts once
        /// EventAggregator is set.
        /// </summary>
        public BChainPredicateAutocompleteViewModel()
        {
        }

        /// <summary>
        /// Gets or sets for IEventAggregator.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get
            {
                return _eventAggregator;
            }

            set
            {
                // Reassigning the same aggregator returns here, so its handler is not subscribed a
                // second time.
                if (_eventAggregator == value)
                {
                    return;
                }

                _eventAggregator = value;
                OnPropertyChanged(nameof(EventAggregator));
                // Subscribes in the setter because the aggregator only becomes available once it
                // has been injected.
                this.SubscribeEvents();
            }
        }

        /// <summary>
        /// Gets or sets for BChainFieldSearchService
        /// </summary>
        [Dependency("BChainFieldsService")]
        public ISearchService BChainFieldsService
        {
            get
            {
                return _bChainFieldsService;
            }

            set
            {
                if (_bChainFieldsService == value)
                {
                    return;
                }

                // Used for field-name tokens, for the exact field lookup in SetupFieldValueUi, and
                // for the synchronous type lookup in GetBqlFieldDataType.
                _bChainFieldsService = value;
                OnPropertyChanged(nameof(BChainFieldsService));
            }
        }

        /// <summary>
        /// Gets or sets for BqlRelationalOperatorsSearchService.
        /// </summary>
        [Dependency("BqlRelationalOperators")]
        public ISearchService BqlRelationalOperatorsService
        {
            get
            {
                return _bqlRelationalOperatorsService;
            }

            set
            {
                if (_bqlRelationalOperatorsService == value)
                {
                    return;
                }

                _bqlRelationalOperatorsService = value;
                OnPropertyChanged(nameof(BqlRelationalOperatorsService));
            }
        }

        /// <summary>
        /// Gets or sets for BqlLogicalOperatorsSearchService.
        /// </summary>
        [Dependency("BqlLogicalOperators")]
        public ISearchService BqlLogicalOperatorsService
        {
            get
            {
                return _bqlLogicalOperatorsService;
            }

            set
            {
                if (_bqlLogicalOperatorsService == value)
                {
                    return;
                }

                _bqlLogicalOperatorsService = value;
                OnPropertyChanged(nameof(BqlLogicalOperatorsService));
            }
        }

        /// <summary>
        /// Gets or sets for BqlEqualityValuesSearchService.
        /// </summary>
        [Dependency("BqlEqualityValues")]
        public ISearchService BqlEqualityValuesService
        {
            get
            {
                return _bqlEqualityValuesService;
            }

            set
            {
                if (_bqlEqualityValuesService == value)
                {
                    return;
                }

                _bqlEqualityValuesService = value;
                OnPropertyChanged(nameof(BqlEqualityValuesService));
            }
        }

        /// <summary>
        /// Gets or sets for BqlDefaultValuesSearchService.
        /// </summary>
        [Dependency("BqlDefaultValues")]
        public ISearchService BqlDefaultValuesService
        {
            get
            {
                return _bqlDefaultValuesService;
            }

            set
            {
                if (_bqlDefaultValuesService == value)
                {
                    return;
                }

                _bqlDefaultValuesService = value;
                OnPropertyChanged(nameof(BqlDefaultValuesService));
            }
        }

        /// <summary>
        /// Gets or sets for AutocompleteListViewModel.
        /// </summary>
        [Dependency("BChainPredicateAutocompleteList")]
        public AC.AutocompleteListViewModel AutocompleteListVm
        {
            get
            {
                return _autocompleteListVm;
            }

            set
            {
                if (_autocompleteListVm == value)
                {
                    return;
                }

                // Detaches this instance from the list being replaced before attaching to the new
                // one. This way only the current list holds this view model as its autocomplete
                // delegate, the interface that the Autocomplete* methods below implement.
                if (_autocompleteListVm != null)
                {
                    _autocompleteListVm.AutocompleteDelegate = null;
                }

                _autocompleteListVm = value;
                OnPropertyChanged(nameof(AutocompleteListVm));

                if (_autocompleteListVm != null)
                {
                    _autocompleteListVm.AutocompleteDelegate = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets for BQLEnumeratedFieldValueSearchService.
        /// </summary>
        [Dependency("BqlEnumeratedFieldValues")]
        public ISearchService BqlEnumeratedFieldValueService
        {
            get
            {
                return _bqlEnumeratedFieldValueService;
            }

            set
            {
                if (_bqlEnumeratedFieldValueService == value)
                {
                    return;
                }

                _bqlEnumeratedFieldValueService = value;
                OnPropertyChanged(nameof(BqlEnumeratedFieldValueService));
            }
        }

        /// <summary>
        /// Gets or sets if the Autocomplete/other controls are being shown.
        /// </summary>
        public BChainPredicateAutocompleteDisplayEnum BChainPredicateAutocompleteDisplay
        {
            get
            {
                return _boardAutocompleteDisplay;
            }

            set
            {
                // None is set for field-value tokens until the field's data type is known.
                // AutocompleteList means searches, navigation and acceptance act on the list, and
                // Date makes AcceptAutocomplete use SelectedDate.
                if (_boardAutocompleteDisplay == value)
                {
                    return;
                }

                _boardAutocompleteDisplay = value;
                OnPropertyChanged(nameof(BChainPredicateAutocompleteDisplay));
            }
        }

        /// <summary>
        /// Gets or sets if there are errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }

            set
            {
                if (_hasErrors == value)
                {
                    return;
                }

                _hasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Gets or sets for the error messages.
        /// </summary>
        public string Messages
        {
            get
            {
                return _messages;
            }

            set
            {
                // Ordinal comparison, so a change in letter case alone still raises a change
                // notification.
                if (string.Equals(_messages, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _messages = value;
                OnPropertyChanged(nameof(Messages));
            }
        }

        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        public DateTime? SelectedDate
        {
            get
            {
                return _selectedDate;
            }

            set
            {
                // While the display is Date, a null value here makes AcceptAutocomplete publish
                // nothing.
                if (_selectedDate == value)
                {
                    return;
                }

                _selectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
            }
        }

        /// <summary>
        /// AutocompleteSelect
        /// </summary>
        public void AutocompleteSelect()
        {
            // AutocompleteSelect and AutocompleteMoveOn behave the same way. Each accepts the
            // current choice and then publishes CurrentElementRegainFocusEvent with a null
            // payload, so focus returns to the element being edited.
            this.AcceptAutocomplete();
            EventAggregator.GetEvent<CurrentElementRegainFocusEvent>().Publish(null);
        }

        /// <summary>
        /// AutocompleteMoveOn
        /// </summary>
        public void AutocompleteMoveOn()
        {
            this.AcceptAutocomplete();
            EventAggregator.GetEvent<CurrentElementRegainFocusEvent>().Publish(null);
        }

        /// <summary>
        /// AutocompleteMoveBack.
        /// </summary>
        public void AutocompleteMoveBack()
        {
            // Back, escape and save-and-exit are not handled here. Each is turned into the
            // matching keyboard user action and sent through the aggregator for other handlers.
            UserActionSender.SendUserAction(
                EventAggregator,
                new UserActionData() { UserAction = UserActionEnum.ShiftTab });
        }

        /// <summary>
        /// AutocompleteEscape.
        /// </summary>
        public void AutocompleteEscape()
        {
            UserActionSender.SendUserAction(
                EventAggregator,
                new UserActionData() { UserAction = UserActionEnum.Escape });
        }

        /// <summary>
        /// AutocompleteSaveAndExit.
        /// </summary>
        public void AutocompleteSaveAndExit()
        {
            UserActionSender.SendUserAction(
                EventAggregator,
                new UserActionData() { UserAction = UserActionEnum.Enter });
        }
        #region IAutocompleteViewModel

        /// <summary>
        /// AutocompleteFilterUiViewModel.
        /// </summary>
        public IAutocompleteFilterUiViewModel AutocompleteFilterUiViewModel
        {
            get
            {
                return _autocompleteFilterUiVm;
            }

            set
            {
                if (_autocompleteFilterUiVm == value)
                {
                    return;
                }

                _autocompleteFilterUiVm = value;
                OnPropertyChanged(nameof(AutocompleteFilterUiViewModel));
            }
        }

        /// <summary>
        /// Gets or sets whether the autocomplete should show.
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
                OnPropertyChanged(nameof(IsAutocompleteVisible));
            }
        }

        /// <summary>
        /// ValueFormatString
        /// </summary>
        public string ValueFormatString
        {
            get
            {
                return _valueFormatString;
            }

            set
            {
                if (string.Equals(_valueFormatString, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _valueFormatString = value;
                OnPropertyChanged(nameof(ValueFormatString));
            }
        }

        /// <summary>
        /// GetActionOnSelect
        /// </summary>
        /// <param name="action">action.</param>
        /// <param name="context">context.</param>
        /// <returns>Action on select.</returns>
        public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Returns a new default action on every call, whatever action or context is passed in.
            return new AutocompleteActionOnSelect();
        }

        /// <summary>
        /// GetViewModelContext
        /// </summary>
        /// <param name="context">The FB context.</param>
        public void GetViewModelContext(IFunctionBuilderViewModelContext context)
        {
            // Do nothing.
        }

        /// <summary>
        /// MoveSelection
        /// </summary>
        /// <param name="action">action.</param>
        /// <param name="context">context.</param>
        public void MoveSelection(AutocompleteViewModelActionEnum action, IUserActionContext context)
        {
            // Do nothing.
        }

        /// <summary>
        /// Reset.
        /// </summary>
        /// <param name="context">context.</param>
        public void Reset(IUserActionContext context)
        {
            // Reset only refreshes the chain type. It does not clear the display state, messages
            // or remembered terminal node.
            GetChainType(context);
        }

        /// <summary>
        /// SetPropertiesInAutocompleteContext
        /// </summary>
        /// <param name="autocompleteContext">autocomplete context.</param>
        public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
        {
            // Do nothing.
        }

        /// <summary>
        /// ShowExtendedDescription
        /// </summary>
        /// <param name="action">action.</param>
        /// <param name="context">context.</param>
        public void ShowExtendedDescription(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Do nothing.
        }
        #endregion

        /// <summary>
        /// Toogle for autocomplete
        /// </summary>
        /// <param name="action">action for toggling inside autocomplete</param>
         /// <param name="context">context</param>
        public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Do nothing.
        }

        /// <summary>
        /// Toogle for LiteralValueEditor
        /// </summary>
        /// <param name="action">action for LiteralValueEditor</param>
        /// <param name="context">context</param>
        public void ToggleLiteralValueEditor(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Do nothing.
        }

        /// <summary>
        /// Toogle Show more
        /// </summary>
        /// <param name="action">action for toogle more</param>
        /// <param name="context">context</param>
        public void ToggleShowMore(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Do nothing.
        }

        /// <summary>
        /// GetCurrentMatches.
        /// </summary>
        /// <returns> List of matches.</returns>
        public IEnumerable<object> GetCurrentMatches()
        {
            // Always returns an empty array. The live matches are held by AutocompleteListVm, not
            // by this view model.
            return new object[0];
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="action">action.</param>
        /// <param name="context">context.</param>
        public void Update(AutocompleteViewModelAction action, IUserActionContext context)
        {
            // Do nothing.
        }

        /// <summary>
        /// Finds the owning function's parameter whose id equals ChainType ignoring case, and
        /// stores its string value with all double quotes removed; a value of "ABC" in quotes
        /// becomes ABC. With no parameter token, no such parameter, or a blank value, the previous
        /// chain type is kept.
        /// </summary>
        private void GetChainType(IUserActionContext context)
        {
            if (context.ParameterToken != null)
            {
                IFbParameterToken chainTypeParameter = context.ParameterToken.Function.Parameters.FirstOrDefault(
                    p => string.Equals(p.ParameterId, "ChainType", System.StringComparison.InvariantCultureIgnoreCase));
                if (chainTypeParameter != null)
                {
                    string type = chainTypeParameter.GetStringValue();
                    if (!string.IsNullOrWhiteSpace(type))
                    {
                        _chainType = type.Replace("\"", "");
                    }
                }
            }
        }

        /// <summary>
        /// Handles each token-context event in two stages. First, when a context is present, it
        /// refreshes the error message, picks the search service and hint from the token kind, and
        /// searches. Then, if the list is showing, it applies navigation keys to the list;
        /// otherwise it may forward a Tab.
        /// </summary>
        private void SubscribeEvents()
        {
            EventAggregator.GetEvent<PredicateElementTokenContextEvent>().Subscribe(
                pete =>
                {
                    if (pete != null)
                    {
                        if (pete.Context != null)
                        {
                            // Search parameters for the list. They are only sent when a search
                            // service is chosen below.
                            var parameters = new Dictionary<string, object>();
                            // Clears the error state on every event so a message left from an
                            // earlier token is not shown for this one.
                            Messages = null;
                            HasErrors = false;
                            if (pete.Context.ErrorMessages != null && pete.Context.ErrorMessages.Any())
                            {
                                // Only the first error message is shown, even when there are
                                // several.
                                Messages = pete.Context.ErrorMessages.First();
                                HasErrors = true;
                            }

                            if (!HasErrors)
                            {
                                // The Messages area shows a success text whenever no errors were
                                // reported.
                                Messages = "Filter Syntax is OK.";
                            }

                            switch (pete.Context.PredicateElementTokenType)
                            {
                                case PredicateElementTokenTypeEnum.Field:
                                    // Field tokens search field names, limited by the chain type.
                                    // The ChainType entry is added even when _chainType is null,
                                    // unlike GetBqlFieldDataType, which omits it when blank.
                                    this.AutocompleteListVm.SearchService = this.BChainFieldsService;
                                    parameters.Add("ChainType", this._chainType);
                                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                                        "Type a {fld}field name{0}, or select one from the list below and hit {key}<Tab>{0}.");
                                    break;
                                case PredicateElementTokenTypeEnum.RelationalOperator:
                                    this.AutocompleteListVm.SearchService = this.BqlRelationalOperatorsService;
                                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                                        "Type a {relop}relational operator{0} (e.g. ==, !=, > etc.), or select one from the list below and hit {key}<Tab>{0}.");
                                    break;
                                case PredicateElementTokenTypeEnum.LogicalOperator:
                                    this.AutocompleteListVm.SearchService = this.BqlLogicalOperatorsService;
                                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                                        "Type a {logop}logical operator{0} (e.g. AND, or OR), or select one from the list below and hit {key}<Tab>{0}.");
                                    break;
                                case PredicateElementTokenTypeEnum.FieldValue:
                                    // Field-value tokens clear the list service and set the
                                    // display to None, so the search block below is skipped.
                                    // SetupFieldValueUi may turn the list back on later, once it
                                    // has looked up the field's data type.
                                    this.AutocompleteListVm.SearchService = null;
                                    this.BChainPredicateAutocompleteDisplay = BChainPredicateAutocompleteDisplayEnum.None;
                                    this.SetupFieldValueUi(pete.Context);
                                    break;
                                default:
                                    // Any other token kind uses the default values service. The
                                    // hint depends on whether a token exists left of the caret,
                                    // meaning there is an expression to edit, and on whether that
                                    // expression has errors.
                                    this.AutocompleteListVm.SearchService = this.BqlDefaultValuesService;
                                    if (pete.Context.TerminalNodeLeftOfCaret != null)
                                    {
                                        if (this.HasErrors)
                                        {
                                            EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                                                "Correct the errors shown in {color:Red}Red{0}, hit {key}<Escape>{0} to abandon the edit, or hit {key}<Tab>{0} to edit other parameters.");
                                        }
                                        else
                                        {
                                            EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                                                "Edit the existing Filter expression, or hit {key}<Tab>{0} to edit other parameters.");
                                        }
                                    }
                                    else
                                    {
                                        EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                                            "Create a Filter expression, or hit {key}<Tab>{0} to edit other parameters.");
                                    }

                                    break;
                            }

                            // A search runs only when a service was chosen above. For field-value
                            // tokens it is null at this point, so this block is skipped.
                            if (this.AutocompleteListVm.SearchService != null)
                            {
                                this.BChainPredicateAutocompleteDisplay =
                                    BChainPredicateAutocompleteDisplayEnum.AutocompleteList;
                                // Remembered so that a later accept replaces this same node.
                                _currentTerminalNode = pete.Context.TerminalNode;
                                // The token's own text filters the matches. It is empty when there
                                // is no terminal node or the node has no symbol.
                                string searchFilter = pete.Context.TerminalNode != null
                                                      && pete.Context.TerminalNode.Symbol != null
                                                          ? pete.Context.TerminalNode.Symbol.Text
                                                          : string.Empty;
                                parameters.Add("IsCellReference", pete.Context.IsCellReference);
                                // GetBqlFieldDataType calls the field service synchronously on
                                // this thread. It returns STRING when there is no associated field
                                // or no exact key match.
                                parameters.Add("BqlFieldDataTypeEnum", this.GetBqlFieldDataType(pete.Context));
                                // A null ErrorMessages list counts as no errors, as in the check
                                // near the top of this handler.
                                parameters.Add("SelectAcMoveNext", pete.Context.ErrorMessages == null || !pete.Context.ErrorMessages.Any());
                                // FieldId is passed only when the associated field token has
                                // non-blank text.
                                if (pete.Context.AssociatedFieldTerminalNode != null
                                    && pete.Context.AssociatedFieldTerminalNode.Symbol != null
                                    && !string.IsNullOrWhiteSpace(pete.Context.AssociatedFieldTerminalNode.Symbol.Text))
                                {
                                    parameters.Add("FieldId", pete.Context.AssociatedFieldTerminalNode.Symbol.Text);
                                }

                                // Asks the list search for at most 20 entries.
                                parameters.Add("MaxCount", 20);
                                this.AutocompleteListVm.Search(searchFilter, parameters);
                            }
                        }

                        // Reads the display state left by the block above or, when the event
                        // carried no context, by an earlier event. While the list is showing, Up
                        // and Down move its selection by one and AcceptAutocomplete inserts the
                        // selection. ShiftTab and any other action do nothing here, and the return
                        // keeps the Tab forwarding below from running.
                        if (this.BChainPredicateAutocompleteDisplay
                            == BChainPredicateAutocompleteDisplayEnum.AutocompleteList)
                        {
                            switch (pete.UserAction)
                            {
                                case PredicateElementUserActionEnum.ShiftTab:
                                    break;
                                case PredicateElementUserActionEnum.Up:
                                    {
                                        this.AutocompleteListVm.MoveSelection(-1);
                                        break;
                                    }

                                case PredicateElementUserActionEnum.Down:
                                    {
                                        this.AutocompleteListVm.MoveSelection(1);
                                        break;
                                    }

                                case PredicateElementUserActionEnum.AcceptAutocomplete:
                                    {
                                        AcceptAutocomplete();
                                        break;
                                    }
                            }

                            return;
                        }

                        // With no list showing, an event whose default accept would be an
                        // autocomplete accept is turned into a Tab user action instead.
                        if (pete.DefaultAcceptActionIsAcceptAutocomplete)
                        {
                            UserActionSender.SendUserAction(
                            EventAggregator,
                            new UserActionData() { UserAction = UserActionEnum.Tab });
                        }
                    }
                });
        }

        private void SetupFieldValueUi(PredicateElementTokenContext petc)
        {
            // Without an associated field token nothing is set up, and the display stays None as
            // set by the caller.
            if (petc.AssociatedFieldTerminalNode != null)
            {
                // Looks up the field's own entry using its exact text, with a count of 1 and an
                // ExactMatch flag. This gives the field's data type without blocking the event
                // handler.
                Task<IEnumerable<KeyDescriptionTuple>> t = BChainFieldsService.GetMatchingEntriesAsync(
                    petc.AssociatedFieldTerminalNode.Symbol.Text,
                    1,
                    new Dictionary<string, object>() { { "ExactMatch", true } });

                t.ContinueWith(
                    (t1) =>
                    {
                        // Keeps only entries whose action is InsertText. The setup proceeds only
                        // when exactly one remains; with none or several, nothing more happens and
                        // the display stays None.
                        var kdts = t1.Result.Where(kdt => kdt.Action == KeyDescriptionActionEnum.InsertText).ToList();
                        if (kdts.Count == 1)
                        {
                            Action<IEnumerable<KeyDescriptionTuple>> action = (k) =>
                            {
                                this.SetupFieldValueUi(petc, kdts.First());
                                return;
                            };
                            // Invoke runs the second overload on the captured dispatcher's thread
                            // and waits there until it finishes. The action ignores its argument
                            // and uses the single entry captured in kdts.
                            this._dispatcher.Invoke(DispatcherPriority.Normal, action, t.Result);
                        }

                        return;
                    });
                t.Start();
            }
        }

        /// <summary>
        /// Second stage of field-value setup, run on the dispatcher thread with the field's single
        /// matching entry. Enumerated fields switch the list to the enumerated value service, and
        /// the data type then selects the hint. BINARY replaces the list service with the equality
        /// values service, even for an enumerated field. If either path turned the list on, a
        /// search runs with the token text as the filter.
        /// </summary>
        private void SetupFieldValueUi(PredicateElementTokenContext petc, KeyDescriptionTuple kdt)
        {
            _currentTerminalNode = petc.TerminalNode;
            // If the injected service does not implement IBqlEnumeratedFieldValueService, the cast
            // yields null and the enumerated check is skipped.
            var service = this.BqlEnumeratedFieldValueService as IBqlEnumeratedFieldValueService;

            string fieldId = null;
            if (petc.AssociatedFieldTerminalNode != null 
                && service != null 
                && service.GetIsEnumeratedField(petc.AssociatedFieldTerminalNode.Symbol.Text))
            {
                this.AutocompleteListVm.SearchService = this.BqlEnumeratedFieldValueService;
                this.BChainPredicateAutocompleteDisplay = BChainPredicateAutocompleteDisplayEnum.AutocompleteList;
                // FieldId is set only on this enumerated path, so for other fields the search
                // below sends a null FieldId.
                fieldId = petc.AssociatedFieldTerminalNode.Symbol.Text;
                EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                    "Type a {fldval}boolean field value{0}, or select one from the list below and hit {key}<Tab>{0}.");
            }

            // For an enumerated field, the hint published by this switch follows the enumerated
            // hint published above.
            switch (kdt.BqlFieldDataType)
            {
                case BqlFieldDataTypeEnum.DATE:
                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                        "Type a date {fldval}field value{0} (in YYYY-MM-DD format).");
                    break;
                case BqlFieldDataTypeEnum.BINARY:
                    this.AutocompleteListVm.SearchService = this.BqlEqualityValuesService;
                    this.BChainPredicateAutocompleteDisplay = BChainPredicateAutocompleteDisplayEnum.AutocompleteList;
                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                        "Type a {fldval}boolean field value{0}, or select one from the list below and hit {key}<Tab>{0}.");
                    break;
                case BqlFieldDataTypeEnum.NUMERIC:
                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                        "Type a numeric {fldval}field value{0}. Only +, -, digits, and . (decimal point) are allowed.");
                    break;
                default:
                    EventAggregator.GetEvent<ShowHintDirectEvent>().Publish(
                        "Type a {fldval}field value{0}.");
                    break;
            }

            if (this.BChainPredicateAutocompleteDisplay == BChainPredicateAutocompleteDisplayEnum.AutocompleteList)
            {
                // Same filter rule as in the event handler: the token's text, or empty when there
                // is no node or symbol.
                string searchFilter = petc.TerminalNode != null && petc.TerminalNode.Symbol != null
                                          ? petc.TerminalNode.Symbol.Text
                                          : string.Empty;
                // Unlike the event handler's search, this one sends no MaxCount, ChainType,
                // IsCellReference or SelectAcMoveNext entries. The data type is looked up again
                // through the field service.
                this.AutocompleteListVm.Search(
                    searchFilter,
                    new Dictionary<string, object>()
                        {
                            { "BqlFieldDataTypeEnum", this.GetBqlFieldDataType(petc) },
                            { "FieldId", fieldId }
                        });
            }
        }

        /// <summary>
        /// Looks up the associated field's text with up to 20 matches, narrowed by chain type when
        /// one is set. It returns the data type of the first entry whose key equals that text
        /// ignoring case. For example, the text amount with results Amount and AmountDue picks
        /// Amount. It falls back to STRING when there is no associated field or no exact key match.
        /// </summary>
        private BqlFieldDataTypeEnum GetBqlFieldDataType(PredicateElementTokenContext petc)
        {
            if (petc.AssociatedFieldTerminalNode != null)
            {
                string fieldId = petc.AssociatedFieldTerminalNode.GetText();
                var parameters = new Dictionary<string, object>();
                if (!string.IsNullOrWhiteSpace(_chainType))
                {
                    parameters.Add("ChainType", this._chainType);
                }

                // ToList runs the query once, so FirstOrDefault below works on a fixed list.
                IEnumerable<KeyDescriptionTuple> result = BChainFieldsService.GetMatchingEntries(fieldId, 20, parameters).ToList();
                KeyDescriptionTuple kdt = result.FirstOrDefault(k => string.Equals(k.Key, fieldId, System.StringComparison.InvariantCultureIgnoreCase));
                if (kdt != null)
                {
                    return kdt.BqlFieldDataType;
                }
            }

            return BqlFieldDataTypeEnum.STRING;
        }

        /// <summary>
        /// Inserts the current choice. In the list state it needs a list and a selected match.
        /// Enumerated matches send a Tab user action instead of text, and other matches publish
        /// their key, quoted when needed, as the replacement for the remembered terminal node. In
        /// the Date state it publishes the selected date. Any other state does nothing.
        /// </summary>
        private void AcceptAutocomplete()
        {
            if (this.BChainPredicateAutocompleteDisplay
                == BChainPredicateAutocompleteDisplayEnum.AutocompleteList && this.AutocompleteListVm != null
                && this.AutocompleteListVm.SelectedMatch != null)
            {
                if (this.AutocompleteListVm.SelectedMatch.Action == KeyDescriptionActionEnum.Enumerated)
                {
                    UserActionSender.SendUserAction(
                    EventAggregator,
                    new UserActionData() { UserAction = UserActionEnum.Tab });
                }
                else
                {
                    string text = this.AutocompleteListVm.SelectedMatch.Key;
                    if (_punctuationRegex.IsMatch(text))
                    {
                        // A key such as A.B contains a period and so is published as 'A.B'.
                        text = $"'{text}'";
                    }

                    EventAggregator.GetEvent<PredicateElementAutocompleteEvent>().Publish(
                     new PredicateElementAutocompleteEventData()
                    {
                        PredicateElementAutocompleteAction = PredicateElementAutocompleteActionEnum.SetTokenFromAutocomplete,
                        CurrentTerminalNode = _currentTerminalNode,
                        Text = text
                    });
                    
                }
            }
            else if (this.BChainPredicateAutocompleteDisplay == BChainPredicateAutocompleteDisplayEnum.Date)
            {
                // With no date selected, nothing is published and the token keeps its text.
                if (this.SelectedDate != null)
                {
                    // The date is written in YYYY-MM-DD form, independent of the current
                    // culture.
                    string text = this.SelectedDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    EventAggregator.GetEvent<PredicateElementAutocompleteEvent>().Publish(
                     new PredicateElementAutocompleteEventData()
                    {
                        PredicateElementAutocompleteAction = PredicateElementAutocompleteActionEnum.SetTokenFromAutocomplete,
                        CurrentTerminalNode = _currentTerminalNode,
                        Text = text
                    });
                }
            }
        }
    }
}
