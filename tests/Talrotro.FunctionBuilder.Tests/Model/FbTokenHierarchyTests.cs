/*
 * Builds a small token tree for a BDH formula that sits between two text blocks, then tests how it
 * is navigated and edited and how its punctuation is kept. Parameter and Bdh assemble the tree,
 * and UpdatePunctuation lays the literal tokens (parentheses, commas, quotes, dividers) among the
 * children. Shape reads those children as a list of literal kinds, with null for any child that is
 * not a literal. The tests cover moving between selectable tokens by direction, and inserting and
 * removing parameters and values while parent links and separators stay in step. They also cover
 * setting a parameter's string value while keeping its value token, its text token and its
 * overrides.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Model
{
    public class FbTokenHierarchyTests
    {
        /// <summary>
        /// Makes a parameter token with one value token for each given text, each set through
        /// SetStringValue; with no texts the parameter has no values.
        /// </summary>
        private static FbParameterToken Parameter(string id, bool isMandatory, bool isMultiValue, params string[] values)
        {
            var parameter = new FbParameterToken { ParameterId = id, IsMandatory = isMandatory, IsSupportsMultiValue = isMultiValue };
            foreach (var text in values)
            {
                var value = new FbParameterValueToken();
                value.SetStringValue(text);
                parameter.Add(value);
            }
            return parameter;
        }

        // "1+" BDH("IBM US Equity", "PX_LAST, PX_OPEN", Per, "W") "+2"
        private static FbTokenHierarchy Bdh(out FbFunctionToken function)
        {
            function = new FbFunctionToken { FunctionId = "BDH" };
            // Only Security, Fields and Per are set, and Fields is the one multi-value parameter,
            // which the navigation test needs in order to reach single values.
            function.Parameters = new IFbParameterToken[]
            {
                Parameter("Security", true, false, "IBM US Equity"),
                Parameter("Fields", true, true, "PX_LAST", "PX_OPEN"),
                Parameter("Per", false, false, "W"),
            };
            // The function sits at index 1 between the two text blocks, so hierarchy[0] and
            // hierarchy[2] are its left and right peers.
            return new FbTokenHierarchy { new FbTextBlockToken { Text = "1+" }, function, new FbTextBlockToken { Text = "+2" } };
        }

        /// <summary>
        /// Maps each child to its literal kind, with null for a child that is not a literal; e.g.
        /// Fields with two values gives null, LQuote, null, Comma, null, RQuote.
        /// </summary>
        private static FbLiteralTokenValueEnum?[] Shape(IFbPartsToken<IFbToken> token)
        {
            return token.Select(t => (t as IFbLiteralToken)?.LiteralTokenValue).ToArray();
        }

        [Fact]
        public void MovingByDirectionStopsOnlyOnSelectablePeers()
        {
            var hierarchy = Bdh(out var function);
            // Punctuation is laid first, so the children include literals that navigation has to
            // step over; e.g. NextSibling from the function id lands on Security, not on the
            // opening parenthesis.
            hierarchy.UpdatePunctuation();
            var parameters = function.Parameters.ToList();
            var fields = parameters[1].Values.ToList();

            Assert.Same(function.FunctionIdToken, function.GetSelectable(FbTokenDirectionEnum.Down));
            Assert.Same(parameters[0], function.FunctionIdToken.GetSelectable(FbTokenDirectionEnum.NextSibling));
            Assert.Same(function.FunctionIdToken, parameters[0].GetSelectable(FbTokenDirectionEnum.PreviousSibling));
            Assert.Same(parameters[2], parameters[1].GetSelectable(FbTokenDirectionEnum.Right));
            // Next from the last parameter gives null and does not move on to the trailing text
            // block, although that block is selectable through the hierarchy.
            Assert.Null(parameters[2].GetSelectable(FbTokenDirectionEnum.Next));
            Assert.Same(parameters[2], parameters[0].GetSelectable(FbTokenDirectionEnum.LastSibling));

            // Values are selectable only in a multi-value parameter.
            Assert.Same(fields[0], parameters[1].GetSelectable(FbTokenDirectionEnum.Down));
            Assert.Same(fields[1], fields[0].GetSelectable(FbTokenDirectionEnum.NextSibling));
            Assert.Null(fields[1].GetSelectable(FbTokenDirectionEnum.NextSibling));
            Assert.Null(parameters[0].GetSelectable(FbTokenDirectionEnum.Down));

            // The hierarchy's Left and Right from the function reach the text blocks, which are
            // selectable peers of it.
            Assert.Same(hierarchy[0], hierarchy.GetSelectablePeerOf(function, FbTokenDirectionEnum.Left));
            Assert.Same(hierarchy[2], hierarchy.GetSelectablePeerOf(function, FbTokenDirectionEnum.Right));

            // From an edited text the nearest selectable token is its parameter, or its value in a list.
            Assert.Same(parameters[0], parameters[0].Values.First().GetFirstFbTextToken().SeekUp<IFbToken>(t => t.IsSelectable));
            Assert.Same(fields[1], fields[1].GetFirstFbTextToken().SeekUp<IFbToken>(t => t.IsSelectable));
        }

        [Fact]
        public void InsertingAndRemovingKeepsParentsAndPunctuation()
        {
            var hierarchy = Bdh(out var function);
            // An empty parameter is put last, so the test can show where InsertNewParameter places
            // a new one.
            var placeholder = new FbParameterToken();
            function.Add(placeholder);
            // The blob later shows up after the parameters, at index 10, just before the closing
            // parenthesis.
            function.Blobs = new[] { new FbBlobToken { Text = "blob" } }.ToList<IFbBlobToken>();

            var inserted = Parameter("Days", false, false, "A");
            // Days lands before the empty placeholder rather than after it, and both the
            // parameter's Function link and its value's Parameter link are set.
            function.InsertNewParameter(inserted);
            Assert.Equal(new[] { "Security", "Fields", "Per", "Days", "" }, function.Parameters.Select(p => p.ParameterId));
            Assert.Same(function, inserted.Function);
            Assert.Same(inserted, inserted.Values.First().Parameter);

            function.Remove(placeholder);
            // Removing a token clears its Parent.
            Assert.Null(placeholder.Parent);
            hierarchy.UpdatePunctuation();

            var L = FbLiteralTokenValueEnum.LParen;
            var R = FbLiteralTokenValueEnum.RParen;
            var C = FbLiteralTokenValueEnum.Comma;
            var Q = FbLiteralTokenValueEnum.LQuote;
            var E = FbLiteralTokenValueEnum.RQuote;
            // BDH ( Security , Fields , Per , Days , blob )
            Assert.Equal(new FbLiteralTokenValueEnum?[] { null, L, null, C, null, C, null, C, null, C, null, R }, Shape(function));
            Assert.IsAssignableFrom<IFbBlobToken>(function[10]);
            // Fields " PX_LAST , PX_OPEN "
            var fields = function.Parameters.ElementAt(1);
            Assert.Equal(new FbLiteralTokenValueEnum?[] { null, Q, null, C, null, E }, Shape(fields));

            // An SP function divides list values with a bar; a removed value takes its separator
            // with it, and the literals that stay keep their identity.
            var closingQuote = fields.Last();
            // With the SP flag, the next UpdatePunctuation puts a Divider where the comma between
            // list values was, at the same index 3.
            function.BbFunctionFlags = Talrotro.FunctionBuilder.Metadata.Enumerations.BbFunctionFlagsEnum.SP;
            hierarchy.UpdatePunctuation();
            Assert.Equal(FbLiteralTokenValueEnum.Divider, ((IFbLiteralToken)fields[3]).LiteralTokenValue);
            fields.Remove(fields.Values.Last());
            hierarchy.UpdatePunctuation();
            Assert.Equal(new FbLiteralTokenValueEnum?[] { null, Q, null, E }, Shape(fields));
            Assert.Same(closingQuote, fields.Last());
            // Every token except the root must be among its parent's children, which shows that
            // the inserts and removals kept parent links and child lists in step.
            Assert.True(hierarchy.GetAllSubTokens().Where(t => t != hierarchy).All(t => ((IFbPartsToken<IFbToken>)t.Parent).Contains(t)));
        }

        [Fact]
        public void StringValueRoundTripsAndKeepsTheTextTokenAndOverrides()
        {
            var parameter = Parameter("Fields", true, true, "PX_LAST", "PX_OPEN");
            var value = parameter.Values.First();
            var text = value.GetFirstFbTextToken();
            value.Add(new FbParameterValueOverrideToken { OverrideId = "CRNCY", OverrideValue = "EUR" });

            // Setting one text on a parameter with two values leaves only the first value token,
            // which keeps its text token and its override, and drops PX_OPEN.
            parameter.SetStringValue("PX_HIGH");

            Assert.Equal("PX_HIGH", parameter.GetStringValue());
            Assert.Same(value, parameter.Values.Single());
            Assert.Same(text, value.ValueParts.Single());
            Assert.Equal("EUR", value.Overrides.Single().OverrideValue);
            Assert.True(value.HasContent);

            // A value of only whitespace has no content even though the override is still attached
            // to it.
            value.SetStringValue(" ");
            Assert.False(value.HasContent);
            parameter.RemoveContentlessValues();
            Assert.Empty(parameter.Values);
            // RemoveContentlessValues left no values, and SetStringValue then creates a new one.
            parameter.SetStringValue("PX_LOW");
            Assert.Equal("PX_LOW", parameter.Values.Single().GetStringValue());
        }
    }
}
