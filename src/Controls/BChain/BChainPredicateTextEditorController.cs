/*
 * Drives a text editor for filter predicates: each text change is parsed into terminal tokens, the
 * tokens are checked against field and operator search services and field data types, and the text
 * is rendered back as coloured runs with error styling. The view reports caret moves, key actions
 * and autocomplete picks; text changes lead to ParseAndRefresh, which parses, validates, renders
 * and then publishes the context at the caret. The parser and the caret context `_petc` are shared
 * state, and the order parse, secondary parse, render, results must hold because later steps read
 * errors written by earlier ones.
 */
using Antlr4.Runtime.Tree;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Services.BChain;
using Talrotro.FunctionBuilder.Services.BChain.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Controls.BChain
{
    public class BChainPredicateTextEditorController : IDisposable
    {
        private bool _isDisposed;
        /// <summary>
        /// Set while ParseAndRefresh replaces the view's content and text, so any CaretIndexChanged
        /// call made in that time is ignored instead of starting another parse.
        /// </summary>
        private bool _blockCaretIndexChanged;
        /// <summary>
        /// The last text that was parsed; CaretIndexChanged compares against it to tell a real edit
        /// from a caret move.
        /// </summary>
        private string _text = string.Empty;
        private BChainPredicateTextEditor _view;
        private int _caretIndex;
        /// <summary>
        /// After GetResults this is the token context at the caret with its error messages;
        /// SecondaryParse also assigns it for each terminal in turn, so it only means the caret
        /// context once GetResults has run.
        /// </summary>
        private PredicateElementTokenContext _petc;

        /// <summary>
        /// Exact formats accepted by ValidateAbsoluteDateString, parsed with the en-US culture so
        /// the result does not depend on the machine's culture.
        /// </summary>
        private static readonly string[] ValidDateFieldValueFormats = new string[] { "yyyy-MM-dd", "yyyy/MM/dd" };
        private static readonly string[] OtherBooleanValues = new string[] { "yes", "no" };
        private static readonly CultureInfo CultureInfoEnUs = new CultureInfo("en-US");

        /// <summary>
        /// One shared decoration collection, applied to every run that is styled as an error.
        /// </summary>
        private readonly TextDecorationCollection _errorTextDecorations = new TextDecorationCollection();

        /// <summary>
        /// Default colours, used for any brush that GetBrushesFromWpfResources cannot find among
        /// the view's resources.
        /// </summary>
        private Brush _errorBrush = Brushes.Red;
        private Brush _fieldBrush = Brushes.DarkGreen;
        private Brush _relationalOperatorBrush = Brushes.Blue;
        private Brush _logicalOperatorBrush = Brushes.Sienna;
        private Brush _fieldValueBrush = Brushes.Purple;
        private Brush _unknownElementBrush = Brushes.Orange;

        /// <summary>
        /// Unity fills the properties marked with Dependency; the three search services are
        /// resolved by their registration names.
        /// </summary>
        [Dependency]
        public BChainGrammarParser Parser { get; set; }

        [Dependency("BChainFieldsService")]
        public ISearchService BChainFieldsService { get; set; }

        [Dependency("BqlRelationalOperators")]
        public ISearchService BqlRelationalOperatorsService { get; set; }

        [Dependency("BqlLogicalOperators")]
        public ISearchService BqlLogicalOperatorsService { get; set; }

        /// <summary>
        /// Must be called before any other method, since every other path uses `_view`; brushes are
        /// read from the view's resources at this point.
        /// </summary>
        public void SetView(BChainPredicateTextEditor view)
        {
            _view = view;

            GetBrushesFromWpfResources();
        }

        /// <summary>
        /// A changed text is parsed and re-rendered in full; a caret move with the same text only
        /// recomputes the caret context and its error messages.
        /// </summary>
        public void CaretIndexChanged(string text, int caretIndex)
        {
            if (!_blockCaretIndexChanged)
            {
                var newText = !string.Equals(text, _text);

                _caretIndex = caretIndex;
                if (newText)
                {
                    _text = text;
                    ParseAndRefresh();
                }
                else
                {
                    GetResults();
                }

                ReportParserState();
            }
        }

        /// <summary>
        /// Shift+Tab is handled here by moving to the previous token; every other action is
        /// published for the view. Accept defaults to accepting the autocomplete only when a caret
        /// context exists and has no error messages.
        /// </summary>
        public void UserAction(PredicateElementUserActionEnum userAction)
        {
            if (userAction != PredicateElementUserActionEnum.ShiftTab)
            {
                // PredicateElementTokenEvent for the view to process an action like Tab, AcceptAutocomplete, or EscapeAutocomplete...
                _view.EventAggregator.GetEvent<PredicateElementTokenContextEvent>().Publish(new PredicateElementTokenEventData { UserAction = userAction, DefaultAcceptActionIsAcceptAutocomplete = userAction == PredicateElementUserActionEnum.AcceptAutocomplete && _petc != null && !_petc.ErrorMessages.Any() });
            }
            else
            {
                MoveBack();
                ReportParserState();
            }
        }

        /// <summary>
        /// Only SetTokenFromAutocomplete actions are handled; any other autocomplete action is
        /// ignored.
        /// </summary>
        public void HandlePredicateElementAutocompleteEvent(PredicateElementAutocompleteEventData peaed)
        {
            if (peaed.PredicateElementAutocompleteAction == PredicateElementAutocompleteActionEnum.SetTokenFromAutocomplete)
            {
                SetTokenFromAutocomplete(peaed.Text, peaed.CurrentTerminalNode);

                ReportParserState();
            }
        }

        public PredicateElementTokenContext GetPredicateElementTokenContext()
        {
            return _petc;
        }

        /// <summary>
        /// Builds a text listing of error and exception counts, caret index, token type, and each
        /// relevant terminal with its range and its role (left of caret, current node, associated
        /// field); returns early when no context has been computed yet.
        /// </summary>
        private void ReportParserState()
        {
            if (_petc == null)
            {
                return;
            }

            var terminals = Parser.RelevantTerminals.ToList();

            var sb = new StringBuilder();
            sb.AppendFormat(">>>>>>>>>>>>>>>>>>>>> Parser State >>>>>>>>>>>>>>>>>>>>\nErrors={0}, Exceptions={1}, CaretIndex={2}, IsCellReference={3}, TokenType={4}, Terminals:...\n",
                            _petc.ErrorCount, _petc.ExceptionCount, _caretIndex, _petc.IsCellReference, _petc.PredicateElementTokenType);
            terminals.ForEach((tn, i) =>
            {
                string detail = string.Empty;

                // Terminals are matched to the context nodes by comparing their symbol references,
                // not their text.
                bool isLeft = _petc.TerminalNodeLeftOfCaret != null && _petc.TerminalNodeLeftOfCaret.Symbol == tn.Symbol;
                bool associatedFieldMatched = _petc.AssociatedFieldTerminalNode != null && _petc.AssociatedFieldTerminalNode.Symbol == tn.Symbol;
                bool currentNodeMatched = _petc.TerminalNode != null && _petc.TerminalNode.Symbol == tn.Symbol;
                if (isLeft) detail = "<LeftOfCaret>";

                if (associatedFieldMatched && currentNodeMatched)
                    detail = "<CurrentNode and AssociatedField>";
                else if (associatedFieldMatched)
                    detail = "<AssociatedField>";
                else if (currentNodeMatched)
                    detail = "<CurrentNode>";

                sb.AppendFormat("{0}: '{1}' [{2}-{3}] {4}\n", i, tn.Symbol.Text, tn.Symbol.StartIndex, tn.Symbol.StopIndex, detail);
            });
        }

        /// <summary>
        /// SecondaryParse must follow Parse because it writes the Error values that Render uses for
        /// styling and GetResults collects; the save event is published only when this completes
        /// without an exception and the text is not blank.
        /// </summary>
        private void ParseAndRefresh()
        {
            try
            {
                _blockCaretIndexChanged = true;

                Parser.Parse(_text);

                SecondaryParse();

                Render();
                GetResults();

                // Setting the view's text happens while the block flag is set, so a caret callback
                // triggered here does not re-enter this method.
                _view.Text = _text;
            }
            finally
            {
                // Cleared in finally so an exception while parsing or rendering does not leave
                // caret changes ignored for good.
                _blockCaretIndexChanged = false;
            }

            if (!string.IsNullOrWhiteSpace(_text) && _view.EventAggregator != null)
            {
                _view.EventAggregator.GetEvent<EnableSaveFunctionEvent>().Publish(true);
            }
        }

        // Looks for expressions that are not caret sensitive like syntax errors, chain fields, and boolean values.
        private void SecondaryParse()
        {
            var terminals = Parser.RelevantTerminals.ToList();

            // A result of -1 means no syntax error, in which case every terminal is checked.
            var firstSyntaxErrorIndex = GetIndexOfFirstSyntaxError();

            terminals.ForEach(rt =>
            {
                _petc = Parser.GetPredicateElementTokenContext(rt);

                var first = _petc.TerminalNode.Symbol.StartIndex;

                // Tokens starting at or after the first syntax error are skipped, because their
                // type comes from a broken parse; for example with an error at index 10, a token
                // at 4 is checked and one at 12 is not.
                if (firstSyntaxErrorIndex < 0 || first < firstSyntaxErrorIndex)
                {
                    switch (_petc.PredicateElementTokenType)
                    {
                        case PredicateElementTokenTypeEnum.Field:
                            SecondaryParseField(rt, _petc);
                            break;

                        case PredicateElementTokenTypeEnum.RelationalOperator:
                            SecondaryParseRelationalOperator(rt, _petc);
                            break;

                        case PredicateElementTokenTypeEnum.LogicalOperator:
                            SecondaryParseLogicalOperator(rt, _petc);
                            break;

                        case PredicateElementTokenTypeEnum.FieldValue:
                            SecondaryParseFieldValue(rt, _petc);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// The field must be an exact case-insensitive key among up to 20 matches from the search
        /// service; for example if "amt" only returns "Amount", the node gets an error. The chain
        /// type, when known, is passed as context to narrow the search.
        /// </summary>
        private void SecondaryParseField(RelevantNode relevantNode, PredicateElementTokenContext petc)
        {
            var fieldId = petc.TerminalNode.GetText();

            var chainType = new BChainViewModelContextHelper(_view).GetChainType();
            Dictionary<string, object> contextItems = new Dictionary<string, object>();
            if (chainType != null)
            {
                contextItems.Add("ChainType", chainType);
            }

            var fields = BChainFieldsService.GetMatchingEntries(fieldId, 20, contextItems).ToList();

            if (!fields.Any(kdt => string.Equals(kdt.Key, fieldId, StringComparison.InvariantCultureIgnoreCase)))
            {
                relevantNode.Error = string.Format("'{0}' is not a valid field name.", fieldId);
            }
        }

        /// <summary>
        /// Only two matches are requested, and an operator is valid only when one of them equals
        /// its text ignoring case.
        /// </summary>
        private void SecondaryParseRelationalOperator(RelevantNode relevantNode, PredicateElementTokenContext petc)
        {
            var operatorId = petc.TerminalNode.GetText();

            var opers = BqlRelationalOperatorsService.GetMatchingEntries(operatorId, 2, null).ToList();

            if (!opers.Any(kdt => string.Equals(kdt.Key, operatorId, StringComparison.InvariantCultureIgnoreCase)))
            {
                relevantNode.Error = string.Format("'{0}' is not a valid relational operator name.", operatorId);
            }
        }

        /// <summary>
        /// Same rule as for relational operators: one of at most two matches must equal the text
        /// ignoring case.
        /// </summary>
        private void SecondaryParseLogicalOperator(RelevantNode relevantNode, PredicateElementTokenContext petc)
        {
            var operatorId = petc.TerminalNode.GetText();

            var opers = BqlLogicalOperatorsService.GetMatchingEntries(operatorId, 2, null).ToList();

            if (!opers.Any(kdt => string.Equals(kdt.Key, operatorId, StringComparison.InvariantCultureIgnoreCase)))
            {
                relevantNode.Error = string.Format("'{0}' is not a valid logical operator name.", operatorId);
            }
        }

        /// <summary>
        /// Validates a value against the data type of the field it belongs to; with no associated
        /// field, or a field not found as an exact case-insensitive key, the value is not checked.
        /// Unlike SecondaryParseField, the field lookup passes no chain type context.
        /// </summary>
        private void SecondaryParseFieldValue(RelevantNode relevantNode, PredicateElementTokenContext petc)
        {
            var fieldValue = petc.TerminalNode.GetText();

            if (fieldValue != null && petc != null && petc.TerminalNode != null && petc.AssociatedFieldTerminalNode != null)
            {
                var fieldId = petc.AssociatedFieldTerminalNode.GetText();

                var fields = BChainFieldsService.GetMatchingEntries(fieldId, 20, null).ToList();
                var field = fields.FirstOrDefault(k => string.Equals(k.Key, fieldId, StringComparison.InvariantCultureIgnoreCase));

                if (field != null)
                {
                    switch (field.BqlFieldDataType)
                    {
                        case Common.Enumerations.BqlFieldDataTypeEnum.BINARY:
                        case Common.Enumerations.BqlFieldDataTypeEnum.Boolean:
                            // bool.TryParse accepts "true" and "false" in any case; "yes" and "no"
                            // in any case are accepted as well.
                            var found = bool.TryParse(fieldValue, out bool fieldIsBool);
                            var actualBool = OtherBooleanValues.Any(obv => string.Equals(obv, fieldValue, StringComparison.InvariantCultureIgnoreCase));
                            if (!found && !actualBool)
                            {
                                relevantNode.Error = string.Format("'{0}' is not a valid boolean value.", fieldValue);
                            }
                            break;

                        case Common.Enumerations.BqlFieldDataTypeEnum.DATE:
                        case Common.Enumerations.BqlFieldDataTypeEnum.Date:
                            if (!DateStringValidator.ValidateAbsoluteDateString(fieldValue))
                            {
                                relevantNode.Error = string.Format("'{0}' is not a valid date value. (Try 'YYYY-MM-DD' format.)", fieldValue);
                            }
                            break;

                        case Common.Enumerations.BqlFieldDataTypeEnum.DateTime:
                            // DateTime fields accept either an absolute date or a relative date
                            // string; Date fields accept only the absolute form.
                            if (!DateStringValidator.ValidateAbsoluteDateString(fieldValue) && !DateStringValidator.ValidateRelativeDateString(fieldValue))
                            {
                                relevantNode.Error = string.Format("'{0}' is not a valid date value. (Try 'YYYY-MM-DD' format or a relative date like '2Y','-12D', etc.)", fieldValue);
                            }
                            break;

                        case Common.Enumerations.BqlFieldDataTypeEnum.NUMERIC:
                        case Common.Enumerations.BqlFieldDataTypeEnum.Number:
                            // Parsing uses the current culture, so which decimal separator is
                            // accepted depends on the machine's settings.
                            if (!double.TryParse(fieldValue, out double result))
                            {
                                relevantNode.Error = string.Format("'{0}' is not a valid integer or decimal value.", fieldValue);
                            }
                            break;

                        // String fields and any other type are accepted without a check.
                        case Common.Enumerations.BqlFieldDataTypeEnum.String:
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the smallest start index among syntax error nodes, or -1 when there are none.
        /// </summary>
        private int GetIndexOfFirstSyntaxError()
        {
            int firstSyntaxErrorIndex = -1;

            var syntaxErrorNodes = Parser.Errors.OfType<SyntaxErrorNode>().ToArray();
            if (syntaxErrorNodes.Any())
            {
                firstSyntaxErrorIndex = syntaxErrorNodes.Select(n => n.Symbol.StartIndex).Min();
            }

            return firstSyntaxErrorIndex;
        }

        /// <summary>
        /// With no terminals the whole text goes into one plain run, so even unparsed text stays
        /// visible.
        /// </summary>
        private void Render()
        {
            var terminals = Parser.RelevantTerminals.ToList();

            if (terminals.Any())
            {
                _view.ApplyDocumentContent(new BChainPredicateDocumentContent { CaretIndex = _caretIndex, Content = MakeBlockForTerminals(terminals) });
            }
            else
            {
                _view.ApplyDocumentContent(new BChainPredicateDocumentContent { CaretIndex = _caretIndex, Content = new Paragraph(new Run(_text)) });
            }
        }

        /// <summary>
        /// Recomputes the caret context and collects its messages: a syntax error notice, each
        /// terminal's own error, and an unbalanced parenthesis hint. None of these are collected
        /// when the caret is on a cell reference, which leaves the list empty.
        /// </summary>
        private void GetResults()
        {
            var terminals = Parser.RelevantTerminals.ToList();

            _petc = Parser.GetPredicateElementTokenContext(_caretIndex);

            List<string> errorMessages = new List<string>();

            if (!_petc.IsCellReference)
            {
                if (Parser.Errors.OfType<SyntaxErrorNode>().Any())
                {
                    errorMessages.Add("The Filter syntax is currently invalid.");
                }

                terminals.Where(rt => rt.HasError).ToList().ForEach(rt =>
                {
                    errorMessages.Add(rt.Error);
                });

                if (Parser.CheckForUnbalancedParenthesis(out int value))
                {
                    // The sign of the parenthesis count picks the wording: a positive count asks
                    // for a close parenthesis, zero or negative for an open one.
                    errorMessages.Add($"Are you missing a {(value > 0 ? "close" : "open")} parenthesis?");
                }

                if (errorMessages.Count == 0)
                {
                    // If the count of Relevant nodes (Terminals) is 0 or not a factor of 4 (4 = Min size of 1 terminal group)
                    if (terminals.Count == 0 || (terminals.Count + 1) % 4 != 0)
                        errorMessages.Add("The Filter is incomplete.");
                }
            }

            // Assigned even when empty, so consumers see an empty list rather than the previous
            // messages.
            _petc.ErrorMessages = errorMessages.AsEnumerable();

            if (_view.EventAggregator != null)
            {
                // PredicateElementTokenContextEvent for the Function Card to relay to the autocomplete popup...
                _view.EventAggregator.GetEvent<PredicateElementTokenContextEvent>().Publish(new PredicateElementTokenEventData { Context = _petc });
            }
        }

        /// <summary>
        /// Replaces the token at the caret with the chosen text, or appends the text when there is
        /// no current token, then sets the caret after it and reparses; blank text does nothing.
        /// </summary>
        private void SetTokenFromAutocomplete(string text, Antlr4.Runtime.Tree.ITerminalNode currentTerminalNode)
        {
            // Split the text at the start of the currentNode...
            if (!string.IsNullOrWhiteSpace(text))
            {
                _view.GetTextAndCaretIndex(out string sourceText, out int sourceIndex);

                if (currentTerminalNode != null)
                {
                    // The current text is parsed again because the view's text may differ from
                    // `_text`; the node is then matched by start, stop and text.
                    Parser.Parse(sourceText);

                    // Re-resolve the node because we've just re-parsed the same text and it will be different now.
                    var terminalNode = Parser.RelevantTerminals.ToList().FirstOrDefault(rt => rt.Symbol.StartIndex == currentTerminalNode.Symbol.StartIndex
                                                                                           && rt.Symbol.StopIndex == currentTerminalNode.Symbol.StopIndex
                                                                                           && rt.Symbol.Text == currentTerminalNode.Symbol.Text);

                    if (terminalNode != null)
                    {
                        var lhs = sourceText.Substring(0, terminalNode.Symbol.StartIndex);

                        // StopIndex is inclusive, so the right part starts one past it; both nodes
                        // share the same range since the match required it.
                        var offset = currentTerminalNode.Symbol.StopIndex + 1;
                        var rhs = sourceText.Length > offset ? sourceText.Substring(offset) : string.Empty;

                        var sb = new StringBuilder(lhs);
                        // Insert the token...
                        sb.Append(text);

                        // Example: "a = b" with "a" replaced by "Amount": the right part " = b"
                        // already starts with a space, so none is added.
                        if (rhs.Length == 0 || !rhs.StartsWith(" "))
                        {
                            sb.Append(" ");   // always add a trailing space
                        }

                        // Continuing the example, the caret is 6 + 1 = 7, just past the existing
                        // space in "Amount = b"; with an empty right part "Amount " gives 7 + 0 =
                        // 7.
                        _caretIndex = sb.Length + (rhs.Length > 0 ? 1 : 0);

                        // Now append the rest of the original string, if any...
                        sb.Append(rhs);

                        _text = sb.ToString();

                        ParseAndRefresh();
                    }
                }
                else
                {
                    // Example: "a =" with "5" gives "a = 5 " and the caret goes to the end, index
                    // 6.
                    var sb = new StringBuilder(sourceText);
                    if (sourceText.Length > 0 && !sourceText.EndsWith(" "))    // (may be redundant)
                        sb.Append(" ");

                    sb.Append(text);
                    sb.Append(" ");
                    _caretIndex = sb.Length;
                    _text = sb.ToString();

                    ParseAndRefresh();
                }
            }
        }

        /// <summary>
        /// Walks the terminals in text order, emitting a run for the gap before each token and a
        /// run for the token itself, then one for any text after the last token. Each token is
        /// coloured by its type, and error styling overrides that colour when a syntax error starts
        /// inside the token or the node has its own error.
        /// </summary>
        private Paragraph MakeBlockForTerminals(List<RelevantNode> relevantTerminals)
        {
            int lastIndex = 0;

            var syntaxErrorNodes = Parser.Errors.OfType<SyntaxErrorNode>().ToArray();
            var syntaxErrorNodesArray = syntaxErrorNodes.ToArray();

            var parserExceptionsArray = Parser.Errors.OfType<ErrorNodeImpl>().Except(syntaxErrorNodes).ToArray();

            var para = new Paragraph();
            var sb = new StringBuilder();

            foreach (var terminalNode in relevantTerminals)
            {
                var ptet = Parser.GetPredicateElementTokenContext(terminalNode);

                var interStart = lastIndex;
                var interStop = terminalNode.Symbol.StartIndex;

                if (interStop > interStart)
                {
                    var interstitial = _text.Substring(interStart, interStop - interStart);
                    var interstitialRun = new Run(interstitial);
                    para.Inlines.Add(interstitialRun);
                    // A gap is styled as an error when a syntax error starts in it or the
                    // following token has its own error.
                    if (syntaxErrorNodesArray.Any(sen => sen.Symbol.StartIndex >= interStart && sen.Symbol.StartIndex <= interStop) || terminalNode.HasError)
                    {
                        interstitialRun.Foreground = _errorBrush;
                        interstitialRun.TextDecorations = _errorTextDecorations;
                    }
                    sb.Append(interstitial);
                }

                // StopIndex is inclusive, so the token length is stop - start + 1 and the next gap
                // starts one past it.
                lastIndex = terminalNode.Symbol.StopIndex + 1;
                var str = _text.Substring(terminalNode.Symbol.StartIndex, lastIndex - terminalNode.Symbol.StartIndex);
                var paraRun = new Run(str);
                sb.Append(str);
                para.Inlines.Add(paraRun);

                switch (ptet.PredicateElementTokenType)
                {
                    case PredicateElementTokenTypeEnum.Unknown:
                        paraRun.Foreground = _unknownElementBrush;
                        break;

                    case PredicateElementTokenTypeEnum.Field:
                        paraRun.Foreground = _fieldBrush;
                        break;

                    case PredicateElementTokenTypeEnum.RelationalOperator:
                        paraRun.Foreground = _relationalOperatorBrush;
                        break;

                    case PredicateElementTokenTypeEnum.FieldValue:
                        paraRun.Foreground = _fieldValueBrush;
                        break;

                    case PredicateElementTokenTypeEnum.LogicalOperator:
                        paraRun.Foreground = _logicalOperatorBrush;
                        break;
                }

                if (syntaxErrorNodesArray.Any(sen => sen.Symbol.StartIndex >= terminalNode.Symbol.StartIndex && sen.Symbol.StartIndex <= terminalNode.Symbol.StopIndex) || terminalNode.HasError)
                {
                    paraRun.Foreground = _errorBrush;
                    paraRun.TextDecorations = _errorTextDecorations;
                }
            }

            if (lastIndex < _text.Length)
            {
                var tail = _text.Substring(lastIndex, _text.Length - lastIndex);
                var tailRun = new Run(tail);
                para.Inlines.Add(tailRun);
                // The upper bound is the text length, so an error symbol reported at the very end
                // of the text also marks the tail.
                if (syntaxErrorNodesArray.Any(sen => sen.Symbol.StartIndex >= lastIndex && sen.Symbol.StartIndex <= _text.Length))
                {
                    tailRun.Foreground = _errorBrush;
                    tailRun.TextDecorations = _errorTextDecorations;
                }
                sb.Append(tail);
            }

            return para;
        }

        /// <summary>
        /// Moves the caret to the start of the token before the current one, or to the last token
        /// when the caret is not on a token. When there is no earlier token or no context,
        /// Shift+Tab is passed back to the view instead.
        /// </summary>
        private void MoveBack()
        {
            if (_petc != null)
            {
                var terminals = Parser.RelevantTerminals.ToList();

                RelevantNode terminalNode = null;
                if (_petc.TerminalNode != null)
                {
                    // Found by symbol reference, so a context from an older parse will not match
                    // and falls back to the last token.
                    terminalNode = terminals.FirstOrDefault(t => t.Symbol == _petc.TerminalNode.Symbol);
                }

                var prevTerminalNode = terminalNode != null ? terminals.PrecedingItem(terminalNode) : terminals.LastOrDefault();

                if (prevTerminalNode != null)
                {
                    _caretIndex = prevTerminalNode.Symbol.StartIndex;

                    ParseAndRefresh();
                }
                else
                {
                    _view.SendUserAction(UI.Enumerations.UserActionEnum.ShiftTab);
                }
            }
            else
            {
                _view.SendUserAction(UI.Enumerations.UserActionEnum.ShiftTab);
            }
        }

        /// <summary>
        /// Accepts only the listed formats and requires the parsed value to have no time of day.
        /// </summary>
        private static bool ValidateAbsoluteDateString(string fieldValue)
        {
            bool result = DateTime.TryParseExact(fieldValue, ValidDateFieldValueFormats, CultureInfoEnUs, DateTimeStyles.None, out DateTime date);
            return result && date.TimeOfDay == TimeSpan.Zero;
        }

        /// <summary>
        /// Any brush resource found on the view replaces its default; if a lookup throws, brushes
        /// already replaced stay replaced and the rest keep their defaults.
        /// </summary>
        private void GetBrushesFromWpfResources()
        {
            if (_view != null)
            {
                try
                {
                    // Get the brushes from the non-dynamic resources that already exist for the control so no special bindings are needed...
                    GetBrush("BChainErrorBrush", ref _errorBrush);
                    GetBrush("BChainFieldBrush", ref _fieldBrush);
                    GetBrush("BChainRelationalOperatorBrush", ref _relationalOperatorBrush);
                    GetBrush("BChainLogicalOperatorBrush", ref _logicalOperatorBrush);
                    GetBrush("BChainFieldValueBrush", ref _fieldValueBrush);
                    GetBrush("BChainUnknownElementBrush", ref _unknownElementBrush);
                }
                catch (Exception)
                {
                    // Ignore failures...
                }
            }
        }

        /// <summary>
        /// Leaves the target unchanged when the resource is missing or is not a Brush.
        /// </summary>
        private void GetBrush(string resourceId, ref Brush targetBrush)
        {
            var sourceBrush = _view.TryFindResource(resourceId) as Brush;
            if (sourceBrush != null)
            {
                targetBrush = sourceBrush;
            }
        }

        #region IDisposable implementation...

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the view reference is released; later calls do nothing because of the disposed
        /// flag.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                if (isDisposing)
                {
                    _view = null;
                }
            }
        }

        #endregion
    }
}
