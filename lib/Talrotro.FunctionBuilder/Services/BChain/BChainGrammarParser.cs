using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using Talrotro.FunctionBuilder.Services.BChain.Enumerations;
using Talrotro.Util;

namespace Talrotro.FunctionBuilder.Services.BChain
{
    /// <summary>
    /// Parses the predicate of the BChain Filter editor:
    /// <code>
    /// predicate : (expr)? EOF ;
    /// expr      : term (logop term)* ;
    /// term      : '(' expr ')' | field relop value ;
    /// field, value : WORD | QUOTED ;   logop : WORD ;   relop : OP ;
    /// OP : [=!&lt;&gt;]+ ;   QUOTED : '...' | "..." ;   WORD : any other run of non-blank characters
    /// </code>
    /// The place of a word decides its part; whether its name is a known field or operator is for the
    /// caller to check. A quoted token's text is its content without the quotes. Recovery: an operator
    /// always becomes a relational operator, a parenthesis opens or closes a group, and a word where
    /// none fits is kept as an <see cref="PredicateElementTokenTypeEnum.Unknown"/> terminal.
    /// </summary>
    public class BChainGrammarParser
    {
        private const int Word = 1;
        private const int Quoted = 2;
        private const int UnterminatedQuoted = 3;
        private const int Operator = 4;
        private const int OpenParenthesis = 5;
        private const int CloseParenthesis = 6;

        private List<ErrorNodeImpl> _errors = new List<ErrorNodeImpl>();
        private int _unbalancedParentheses;
        private PredicateElementTokenTypeEnum _expectedNext;
        private RelevantNode _pendingField;

        public List<RelevantNode> RelevantTerminals { get; private set; } = new List<RelevantNode>();

        /// <summary><see cref="SyntaxErrorNode"/>s, and plain error nodes for the tokens skipped while recovering.</summary>
        public IEnumerable<ErrorNodeImpl> Errors
        {
            get { return _errors; }
        }

        public void Parse(string text)
        {
            var terminals = new List<RelevantNode>();
            var errors = new List<ErrorNodeImpl>();
            var expected = PredicateElementTokenTypeEnum.Field;
            RelevantNode field = null;
            int depth = 0, strayCloses = 0;
            var tokens = Tokenize(text ?? string.Empty);

            foreach (var token in tokens)
            {
                switch (token.Type)
                {
                    case OpenParenthesis:
                        if (expected != PredicateElementTokenTypeEnum.Field)
                        {
                            errors.Add(new SyntaxErrorNode(token));
                        }
                        depth++;
                        expected = PredicateElementTokenTypeEnum.Field;
                        break;

                    case CloseParenthesis:
                        if (expected != PredicateElementTokenTypeEnum.LogicalOperator || depth == 0)
                        {
                            errors.Add(new SyntaxErrorNode(token));
                        }
                        if (depth > 0)
                        {
                            depth--;
                        }
                        else
                        {
                            strayCloses++;
                            errors.Add(new ErrorNodeImpl(token));
                        }
                        expected = PredicateElementTokenTypeEnum.LogicalOperator;
                        break;

                    case Operator:
                        if (expected != PredicateElementTokenTypeEnum.RelationalOperator)
                        {
                            errors.Add(new SyntaxErrorNode(token));
                            field = expected == PredicateElementTokenTypeEnum.FieldValue ? field : null;
                        }
                        terminals.Add(new RelevantNode(token, PredicateElementTokenTypeEnum.RelationalOperator, field));
                        expected = PredicateElementTokenTypeEnum.FieldValue;
                        break;

                    case TokenConstants.Eof:
                        if ((expected != PredicateElementTokenTypeEnum.LogicalOperator && tokens.Count > 1) || depth > 0)
                        {
                            errors.Add(new SyntaxErrorNode(token));
                        }
                        break;

                    default:
                        if (token.Type == UnterminatedQuoted)
                        {
                            errors.Add(new SyntaxErrorNode(token));
                        }
                        if (expected == PredicateElementTokenTypeEnum.RelationalOperator || (expected == PredicateElementTokenTypeEnum.LogicalOperator && token.Type != Word))
                        {
                            errors.Add(new SyntaxErrorNode(token));
                            errors.Add(new ErrorNodeImpl(token));
                            terminals.Add(new RelevantNode(token, PredicateElementTokenTypeEnum.Unknown, null));
                            break;
                        }
                        var node = new RelevantNode(token, expected, expected == PredicateElementTokenTypeEnum.LogicalOperator ? null : field);
                        terminals.Add(node);
                        if (expected == PredicateElementTokenTypeEnum.Field)
                        {
                            field = node;
                            expected = PredicateElementTokenTypeEnum.RelationalOperator;
                        }
                        else if (expected == PredicateElementTokenTypeEnum.FieldValue)
                        {
                            expected = PredicateElementTokenTypeEnum.LogicalOperator;
                        }
                        else
                        {
                            field = null;
                            expected = PredicateElementTokenTypeEnum.Field;
                        }
                        break;
                }
            }

            RelevantTerminals = terminals;
            _errors = errors;
            _expectedNext = expected;
            _pendingField = expected == PredicateElementTokenTypeEnum.RelationalOperator || expected == PredicateElementTokenTypeEnum.FieldValue ? field : null;
            _unbalancedParentheses = depth > 0 ? depth : -strayCloses;
        }

        /// <summary>
        /// True when parentheses don't pair up; <paramref name="value"/> is then the number of groups
        /// left open (positive), or minus the number of closing parentheses without an opening one.
        /// </summary>
        public bool CheckForUnbalancedParenthesis(out int value)
        {
            value = _unbalancedParentheses;
            return value != 0;
        }

        /// <summary>
        /// The context at a caret: the terminal the caret is in or just after (or else the one that
        /// starts at it), and the nearest terminal starting left of the caret. Past the last terminal
        /// the caret is where the next element goes, so the context has the part expected there (and
        /// the field of its term), with no terminal.
        /// </summary>
        public PredicateElementTokenContext GetPredicateElementTokenContext(int caretIndex)
        {
            var left = RelevantTerminals.LastOrDefault(n => n.Symbol.StartIndex < caretIndex);
            var node = left != null && caretIndex <= left.Symbol.StopIndex + 1
                ? left
                : RelevantTerminals.FirstOrDefault(n => n.Symbol.StartIndex == caretIndex);
            var context = CreateContext(node, left);
            if (node == null && left != null && left == RelevantTerminals.Last())
            {
                context.PredicateElementTokenType = _expectedNext;
                context.AssociatedFieldTerminalNode = _pendingField;
            }
            return context;
        }

        public PredicateElementTokenContext GetPredicateElementTokenContext(RelevantNode relevantNode)
        {
            return CreateContext(relevantNode, relevantNode);
        }

        private PredicateElementTokenContext CreateContext(RelevantNode node, RelevantNode left)
        {
            var syntaxErrors = _errors.OfType<SyntaxErrorNode>().Count();
            return new PredicateElementTokenContext
            {
                TerminalNode = node,
                TerminalNodeLeftOfCaret = left,
                AssociatedFieldTerminalNode = node?.AssociatedField,
                PredicateElementTokenType = node?.TokenType ?? PredicateElementTokenTypeEnum.Unknown,
                IsCellReference = node != null && node.Symbol.Type == Word && ExcelAddress.TryParse(node.Symbol.Text, out _, true)
                                  && (node.TokenType == PredicateElementTokenTypeEnum.FieldValue || RelevantTerminals.Count == 1),
                ErrorCount = syntaxErrors,
                ExceptionCount = _errors.Count - syntaxErrors
            };
        }

        private static List<IToken> Tokenize(string text)
        {
            var tokens = new List<IToken>();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                var start = i;
                int type;
                string tokenText = null;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '(' || c == ')')
                {
                    type = c == '(' ? OpenParenthesis : CloseParenthesis;
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    var close = text.IndexOf(c, i + 1);
                    i = close < 0 ? text.Length : close + 1;
                    type = close < 0 ? UnterminatedQuoted : Quoted;
                    tokenText = text.Substring(start + 1, (close < 0 ? text.Length : close) - start - 1);
                }
                else if (IsOperatorChar(text, i))
                {
                    while (i < text.Length && IsOperatorChar(text, i))
                    {
                        i++;
                    }
                    type = Operator;
                }
                else
                {
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '(' && text[i] != ')' && !IsOperatorChar(text, i))
                    {
                        i++;
                    }
                    type = Word;
                }
                tokens.Add(new CommonToken(type, tokenText ?? text.Substring(start, i - start)) { StartIndex = start, StopIndex = i - 1, Line = 1, Column = start, TokenIndex = tokens.Count });
            }
            tokens.Add(new CommonToken(TokenConstants.Eof, "<EOF>") { StartIndex = text.Length, StopIndex = text.Length - 1, Line = 1, Column = text.Length, TokenIndex = tokens.Count });
            return tokens;
        }

        /// <summary>'=', '&lt;', '&gt;', and '!' before '=' (elsewhere '!' belongs to a word, as in Sheet1!A1).</summary>
        private static bool IsOperatorChar(string text, int i)
        {
            var c = text[i];
            return c == '=' || c == '<' || c == '>' || (c == '!' && i + 1 < text.Length && text[i + 1] == '=');
        }
    }
}
