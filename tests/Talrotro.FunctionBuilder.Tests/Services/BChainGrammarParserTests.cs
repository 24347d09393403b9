/*
 * Tests BChainGrammarParser on predicates made of field, relational operator and value terms,
 * joined by and/or and grouped in parentheses. After Parse the tests read Errors,
 * RelevantTerminals (the terminals that carry meaning, in text order) and the parenthesis balance.
 * They also read the context for a terminal or a caret offset: the element type, the terminal at
 * or left of the caret, the field a value belongs to, and whether the text is a cell reference.
 */
using System.Linq;
using Antlr4.Runtime.Tree;
using Talrotro.FunctionBuilder.Services.BChain;
using Talrotro.FunctionBuilder.Services.BChain.Enumerations;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Services
{
    public class BChainGrammarParserTests
    {
        /// <summary>
        /// Each case gets a new parser, so no parse state carries over from one case to the next.
        /// </summary>
        private static BChainGrammarParser Parse(string text)
        {
            var parser = new BChainGrammarParser();
            parser.Parse(text);
            return parser;
        }

        [Fact]
        public void TermsGiveFieldOperatorValueJoinedByLogicalOperators()
        {
            // Fields may be bare or single-quoted, and values may be numbers, dates or
            // double-quoted text; the parentheses do not appear among RelevantTerminals.
            var parser = Parse("(px_last >= 10.5 and 'Block Height'==2024-01-01) or Miner != \"a b\"");

            Assert.Empty(parser.Errors);
            Assert.False(parser.CheckForUnbalancedParenthesis(out _));
            Assert.Equal(new[] { "px_last", ">=", "10.5", "and", "Block Height", "==", "2024-01-01", "or", "Miner", "!=", "a b" },
                         parser.RelevantTerminals.Select(t => t.GetText()));
            Assert.Equal(new[] { PredicateElementTokenTypeEnum.Field, PredicateElementTokenTypeEnum.RelationalOperator, PredicateElementTokenTypeEnum.FieldValue, PredicateElementTokenTypeEnum.LogicalOperator },
                         parser.RelevantTerminals.Take(4).Select(t => parser.GetPredicateElementTokenContext(t).PredicateElementTokenType).ToArray());

            // A quoted token spans its quotes; its text is the content.
            var quoted = parser.RelevantTerminals[4];
            // The offsets include both quotes: 'Block Height' runs from the quote at 21 to the
            // quote at 34.
            Assert.Equal(21, quoted.Symbol.StartIndex);
            Assert.Equal(34, quoted.Symbol.StopIndex);
            // The context of a value points back to the field of its term, here the quoted Block
            // Height node.
            Assert.Same(quoted, parser.GetPredicateElementTokenContext(parser.RelevantTerminals[6]).AssociatedFieldTerminalNode);
        }

        [Fact]
        public void SyntaxErrorsAreFoundWhereTheyStart()
        {
            var missingValue = Parse("price ==");
            // "price ==" is 8 characters long, so the error is placed at the end of the input,
            // where the value should start.
            Assert.Equal(8, Assert.Single(missingValue.Errors.OfType<SyntaxErrorNode>()).Symbol.StartIndex);

            // A word where no part fits is kept as Unknown and skipped.
            var extraWord = Parse("Block Height == 1");
            // Unquoted, "Block" is taken as the field, and "Height", starting at 6, is where the
            // error starts.
            Assert.Equal(6, Assert.Single(extraWord.Errors.OfType<SyntaxErrorNode>()).Symbol.StartIndex);
            // Offset 8 falls inside "Height" (6 to 11), so this is the context of the skipped
            // word.
            var context = extraWord.GetPredicateElementTokenContext(8);
            Assert.Equal(PredicateElementTokenTypeEnum.Unknown, context.PredicateElementTokenType);
            Assert.Equal(1, context.ErrorCount);
            Assert.Equal(1, context.ExceptionCount);
            // RelevantTerminals holds Block, == and 1, without Height, so index 2 is the value,
            // and its field is Block.
            Assert.Equal("Block", extraWord.GetPredicateElementTokenContext(extraWord.RelevantTerminals[2]).AssociatedFieldTerminalNode.GetText());

            // An unclosed quote gives one syntax error; input of only whitespace gives none.
            Assert.Single(Parse("price == 'open").Errors.OfType<SyntaxErrorNode>());
            Assert.Empty(Parse("  ").Errors);
        }

        [Fact]
        public void UnbalancedParenthesesTellWhichOneIsMissing()
        {
            // The out value is 1 when an opening parenthesis is unclosed, -1 when a closing one
            // has no opener, and 0 when they balance.
            Assert.True(Parse("((a == 1) or b == 2").CheckForUnbalancedParenthesis(out var open));
            Assert.Equal(1, open);
            Assert.True(Parse("a == 1) or b == 2").CheckForUnbalancedParenthesis(out var close));
            Assert.Equal(-1, close);
            Assert.False(Parse("(a == 1) or (b == 2)").CheckForUnbalancedParenthesis(out var none));
            Assert.Equal(0, none);
        }

        [Fact]
        public void ContextAtTheCaretIsTheElementBeingTyped()
        {
            // The offsets are: price 0 to 4, >= 6 to 7, 10 at 9 to 10, and 12 to 14, with a
            // trailing space, for a length of 16.
            var parser = Parse("price >= 10 and ");

            PredicateElementTokenContext At(int caret) => parser.GetPredicateElementTokenContext(caret);
            string Text(ITerminalNode node) => node?.GetText();

            Assert.Equal(PredicateElementTokenTypeEnum.Field, At(3).PredicateElementTokenType);
            // At 5, right after "price", the caret still takes the word to its left.
            Assert.Equal("price", Text(At(5).TerminalNode));
            // At 6 the caret is just before ">=" and takes that token, so a caret at either end of
            // a token matches it.
            Assert.Equal(">=", Text(At(6).TerminalNode));
            Assert.Equal(PredicateElementTokenTypeEnum.RelationalOperator, At(6).PredicateElementTokenType);
            // At 11, right after "10", the context is the value, tied to its field price.
            Assert.Equal(PredicateElementTokenTypeEnum.FieldValue, At(11).PredicateElementTokenType);
            Assert.Equal("price", Text(At(11).AssociatedFieldTerminalNode));
            Assert.Equal(PredicateElementTokenTypeEnum.LogicalOperator, At(15).PredicateElementTokenType);

            // Past the last element the caret is on none, where the next element goes.
            var end = At(16);
            Assert.Equal(PredicateElementTokenTypeEnum.Field, end.PredicateElementTokenType);
            Assert.Null(end.TerminalNode);
            Assert.Equal("and", Text(end.TerminalNodeLeftOfCaret));
            var value = Parse("price >= ").GetPredicateElementTokenContext(9);
            Assert.Equal(PredicateElementTokenTypeEnum.FieldValue, value.PredicateElementTokenType);
            Assert.Equal("price", Text(value.AssociatedFieldTerminalNode));
            // Caret 6 sits between the two spaces and touches no token; with text still to its
            // right, it gets Unknown rather than the type of the next element.
            Assert.Equal(PredicateElementTokenTypeEnum.Unknown, Parse("price  >= 1").GetPredicateElementTokenContext(6).PredicateElementTokenType);
            Assert.Null(Parse("").GetPredicateElementTokenContext(0).TerminalNodeLeftOfCaret);

            // Cell references: as a value, or as the whole predicate.
            Assert.True(Parse("price > $B$2").GetPredicateElementTokenContext(12).IsCellReference);
            Assert.True(Parse("Sheet1!A1").GetPredicateElementTokenContext(9).IsCellReference);
            // Cell-like text in field position, like quoted text in value position, is not a cell
            // reference.
            Assert.False(Parse("A1 > 2").GetPredicateElementTokenContext(2).IsCellReference);
            Assert.False(Parse("price > 'B2'").GetPredicateElementTokenContext(12).IsCellReference);
        }
    }
}
