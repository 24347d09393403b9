// Stands in for Talrotro.Util's ExcelFormulaParser4 parser: reads a cell formula into an expression tree.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;
using Talrotro.Util.ExcelFormulaParser4.Factory;

namespace Talrotro.Util.ExcelFormulaParser4.Parser
{
    /// <summary>
    /// Reads a formula (the leading '=' is optional and stays out of the members) into functions,
    /// parenthesised groups, operands, operators and delimiters. Each member keeps its source text,
    /// whitespace included, so the members' texts in order give back the formula. Every argument slot
    /// of a function holds at least one member: an empty one, such as "F()" or "F(1,,2)", gets an
    /// operand with empty text. Unbalanced input is read as far as it goes; nothing throws here.
    /// </summary>
    public class ExcelExpressionParser
    {
        private enum Kind { Operand, Function, Open, Close, Delimiter, Operator, OpenArray, CloseArray }

        private class Token
        {
            public Kind Kind;
            public string Text;
        }

        private const string OperatorChars = "+-*/^&=<>%";
        private const string PunctuationChars = "(){},;";

        private readonly IExpressionTreeFactory _factory;
        private List<Token> _tokens;
        private int _position;

        public ExcelExpressionParser(IExpressionTreeFactory factory)
        {
            _factory = factory;
        }

        public IExcelExpression ParseExpression(string expression)
        {
            var text = expression ?? string.Empty;
            var start = text.TrimStart().StartsWith("=") ? text.IndexOf('=') + 1 : 0;
            var root = (ExcelExpression)_factory.Create<IExcelExpression>();
            root.Text = text.Substring(0, start);
            _tokens = Tokenize(text.Substring(start));
            _position = 0;
            ParseMembers(root, false, false);
            return root;
        }

        /// <summary>Reads members into the container until its ')' (when nested) or the end.</summary>
        private void ParseMembers(Container container, bool isFunction, bool isNested)
        {
            var argumentDue = isFunction;
            while (_position < _tokens.Count)
            {
                var token = _tokens[_position++];
                if (argumentDue && (token.Kind == Kind.Delimiter || token.Kind == Kind.Close))
                {
                    AddOperand(container, string.Empty, null);
                }
                argumentDue = isFunction && token.Kind == Kind.Delimiter;
                switch (token.Kind)
                {
                    case Kind.Function:
                        var function = Add<IFunction, Function>(container, token.Text);
                        function.Name = token.Text.Trim().TrimEnd('(').Trim();
                        ParseMembers(function, true, true);
                        break;
                    case Kind.Open:
                        ParseMembers(Add<IContainer, Container>(container, token.Text), false, true);
                        break;
                    case Kind.Close:
                        Add<ICloseContainer, CloseContainer>(container, token.Text);
                        if (isNested)
                        {
                            return;
                        }
                        break;
                    case Kind.Delimiter:
                        Add<IDelimiter, Delimiter>(container, token.Text);
                        break;
                    case Kind.OpenArray:
                        ParseArray(container, token);
                        break;
                    case Kind.Operand:
                        AddOperand(container, token.Text, null);
                        break;
                    default:
                        // Operators, and a '}' with no '{' before it.
                        Add<IOperator, Operator>(container, token.Text);
                        break;
                }
            }
            if (argumentDue)
            {
                AddOperand(container, string.Empty, null);
            }
        }

        /// <summary>An array constant is one operand; its elements, split at ',' and ';', go to Vector.</summary>
        private void ParseArray(Container container, Token open)
        {
            var text = new StringBuilder(open.Text);
            var elements = new List<string>();
            var element = new StringBuilder();
            while (_position < _tokens.Count)
            {
                var token = _tokens[_position++];
                text.Append(token.Text);
                if (token.Kind == Kind.CloseArray)
                {
                    break;
                }
                if (token.Kind == Kind.Delimiter)
                {
                    elements.Add(element.ToString().Trim());
                    element.Clear();
                }
                else
                {
                    element.Append(token.Text);
                }
            }
            elements.Add(element.ToString().Trim());
            AddOperand(container, text.ToString(), elements);
        }

        private void AddOperand(Container container, string text, List<string> arrayElements)
        {
            var operand = Add<ISimpleOperand, SimpleOperand>(container, text);
            operand.Parent = container;
            if (arrayElements != null)
            {
                operand.IsArray = true;
                foreach (var elementText in arrayElements)
                {
                    var element = (SimpleOperand)_factory.Create<ISimpleOperand>();
                    element.Text = elementText;
                    element.Parent = container;
                    operand.Vector.Add(element);
                }
            }
            operand.ParseInterior();
        }

        private TNode Add<TInterface, TNode>(Container container, string text)
            where TInterface : IBaseExpressionTreeMember
            where TNode : BaseExpressionTreeMember
        {
            var node = (TNode)(object)_factory.Create<TInterface>();
            node.Text = text;
            container.Members.Add(node);
            return node;
        }

        /// <summary>
        /// Splits the text into tokens. Whitespace after punctuation or an operator joins that token;
        /// other whitespace starts the next token (or ends the last one).
        /// </summary>
        private static List<Token> Tokenize(string s)
        {
            var tokens = new List<Token>();
            var pending = string.Empty;
            var i = 0;
            while (i < s.Length)
            {
                var start = i;
                var c = s[i];
                var last = tokens.LastOrDefault();
                var operandDue = last == null || (last.Kind != Kind.Operand && last.Kind != Kind.Close && last.Kind != Kind.CloseArray);
                Kind kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i]))
                    {
                        i++;
                    }
                    if (operandDue && last != null)
                    {
                        last.Text += s.Substring(start, i - start);
                    }
                    else
                    {
                        pending += s.Substring(start, i - start);
                    }
                    continue;
                }
                if (c == '"')
                {
                    i = SkipQuoted(s, i);
                    kind = Kind.Operand;
                }
                else if (PunctuationChars.IndexOf(c) >= 0)
                {
                    i++;
                    kind = c == '(' ? Kind.Open : c == ')' ? Kind.Close : c == '{' ? Kind.OpenArray : c == '}' ? Kind.CloseArray : Kind.Delimiter;
                }
                else if (OperatorChars.IndexOf(c) >= 0 && !(operandDue && (c == '-' || c == '+') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '.')))
                {
                    i++;
                    if (i < s.Length && ((c == '<' && (s[i] == '>' || s[i] == '=')) || (c == '>' && s[i] == '=')))
                    {
                        i++;
                    }
                    kind = Kind.Operator;
                }
                else
                {
                    // A name, number, reference or signed number; "NAME(" opens a function.
                    i = SkipName(s, i);
                    kind = Kind.Operand;
                    if (i < s.Length && s[i] == '(')
                    {
                        i++;
                        kind = Kind.Function;
                    }
                }
                tokens.Add(new Token { Kind = kind, Text = pending + s.Substring(start, i - start) });
                pending = string.Empty;
            }
            if (pending.Length > 0 && tokens.Count > 0)
            {
                tokens[tokens.Count - 1].Text += pending;
            }
            return tokens;
        }

        /// <summary>Returns the index after the closing quote; a doubled quote stays inside.</summary>
        private static int SkipQuoted(string s, int i)
        {
            var quote = s[i++];
            while (i < s.Length)
            {
                if (s[i++] == quote)
                {
                    if (i < s.Length && s[i] == quote)
                    {
                        i++;
                        continue;
                    }
                    return i;
                }
            }
            return i;
        }

        /// <summary>
        /// Returns the index after a name, number or reference: 'Sheet name'!A1, Table[Column], 1.5E+3,
        /// -2, #N/A and the like.
        /// </summary>
        private static int SkipName(string s, int i)
        {
            var start = i;
            if (s[i] == '-' || s[i] == '+')
            {
                i++;
            }
            while (i < s.Length)
            {
                var c = s[i];
                if (c == '\'')
                {
                    i = SkipQuoted(s, i);
                }
                else if (c == '[')
                {
                    for (var depth = 0; i < s.Length; i++)
                    {
                        depth += s[i] == '[' ? 1 : s[i] == ']' ? -1 : 0;
                        if (depth == 0)
                        {
                            i++;
                            break;
                        }
                    }
                }
                else if ((c == '+' || c == '-') && IsExponent(s.Substring(start, i - start)))
                {
                    i++;
                }
                else if (char.IsWhiteSpace(c) || c == '"' || PunctuationChars.IndexOf(c) >= 0 || (OperatorChars.IndexOf(c) >= 0 && !(c == '/' && s[start] == '#')))
                {
                    break;
                }
                else
                {
                    i++;
                }
            }
            return i;
        }

        private static bool IsExponent(string number)
        {
            var digits = number.TrimStart('-', '+');
            return digits.Length > 1 && (digits.EndsWith("E") || digits.EndsWith("e")) && digits.Take(digits.Length - 1).All(ch => char.IsDigit(ch) || ch == '.') && digits.Any(char.IsDigit);
        }
    }
}
