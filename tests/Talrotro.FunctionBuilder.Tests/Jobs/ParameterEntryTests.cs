/*
 * Each test types values, moves between tokens or clicks tokens through a Session, then checks the
 * regenerated Formula, the values of a parameter and which token is in edit. Most tests start from
 * the four-argument Bdh formula and use TextOf to reach the first text part of a named parameter,
 * either to click it or to compare it with the token in edit. The moves covered are Tab, ShiftTab,
 * Ctrl+Left and Ctrl+Right, Home, End, "(" and ",", clicks and typing on a token. They also cover
 * nested functions, an optional parameter and text outside the function, empty values that are
 * kept or dropped, and when a typed value is quoted.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// Entering parameter values and moving between tokens (job 3). Under Mono the field list can't
    /// take Tab (it reads the host's HostingApp), so Fields values are left with Ctrl+Right.
    /// </summary>
    public class ParameterEntryTests
    {
        /// <summary>
        /// Expected formulas below use ", " between arguments because the builder writes them back
        /// that way.
        /// </summary>
        private const string Bdh = "=BDH(\"IBM US Equity\",\"PX_LAST\",\"1/1/2020\",\"12/31/2020\")";

        /// <summary>
        /// First() throws if the named parameter has no values or the value has no parts, so this
        /// suits only parameters that already hold text.
        /// </summary>
        private static IFbToken TextOf(Session s, string id) => s.Parameter(id).Values.First().ValueParts.First();

        [Fact]
        public void TypedValuesAndMovesBetweenTokensMakeTheFormula()
        {
            var s = new Session();
            s.Act(UserActionEnum.TextChanged, "BDH");
            s.Act(UserActionEnum.Tab);
            s.Act(UserActionEnum.TextChanged, "IBM US Equity");
            s.Act(UserActionEnum.Tab);
            s.Act(UserActionEnum.TextChanged, "PX_LAST");
            // Ctrl+Right inside Fields opens a new empty value after PX_LAST, into which PX_OPEN
            // is typed.
            s.Act(UserActionEnum.CtrlRight);
            s.Act(UserActionEnum.TextChanged, "PX_OPEN");
            s.Act(UserActionEnum.CtrlRight);
            // Ctrl+Right on the new empty field leaves Fields; the empty value is dropped.
            s.Act(UserActionEnum.CtrlRight);
            // The edit is now on StartDate, and the typed A1 ends up unquoted in the formula.
            s.Act(UserActionEnum.TextChanged, "A1");
            s.Act(UserActionEnum.Tab);
            s.Act(UserActionEnum.TextChanged, "12/31/2020");

            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST, PX_OPEN\", A1, \"12/31/2020\")", s.Formula);
            Assert.Equal(new[] { "PX_LAST", "PX_OPEN" }, s.Parameter("Fields").Values.Select(v => v.GetStringValue()));
            // Assert.Same checks that the token in edit is the EndDate text token itself, not an
            // equal copy.
            Assert.Same(TextOf(s, "EndDate"), s.Hierarchy.GetIsEditFbToken());
        }

        /// <summary>
        /// The text box sends "(" and "," as commands only where the last step enabled them.
        /// </summary>
        [Fact]
        public void OpenParenthesisAfterTheFunctionIdAndCommaAfterAValueMoveOnAsTabDoes()
        {
            var s = new Session();
            s.Act(UserActionEnum.TextChanged, "BDH");
            // After the id is typed, the id token enables "(" as a command, and the next Act sends
            // that command with the current text.
            Assert.True(s.Hierarchy.GetIsEditFbToken().SpecialKeysEnabled.HasFlag(SpecialKeysEnabledFlags.OpenParenthesis));
            s.Act(UserActionEnum.OpenParenthesis, "BDH");
            s.Act(UserActionEnum.TextChanged, "IBM US Equity");
            Assert.True(s.Hierarchy.GetIsEditFbToken().SpecialKeysEnabled.HasFlag(SpecialKeysEnabledFlags.Comma));
            s.Act(UserActionEnum.Comma, "IBM US Equity");

            // "(" opens BDH with four empty arguments, and "," after Security moves the edit on to
            // Fields as Tab would.
            Assert.Equal("=BDH(\"IBM US Equity\", \"\", \"\", \"\")", s.Formula);
            Assert.Equal("Fields", s.Hierarchy.GetIsEditFbToken().SeekUp<IFbParameterToken>().ParameterId);
        }

        [Theory]
        [InlineData(UserActionEnum.Tab, "12/31/2020")]
        [InlineData(UserActionEnum.ShiftTab, "PX_LAST")]
        [InlineData(UserActionEnum.CtrlRight, "12/31/2020")]
        [InlineData(UserActionEnum.CtrlLeft, "PX_LAST")]
        [InlineData(UserActionEnum.Home, "BDH")]
        [InlineData(UserActionEnum.End, "12/31/2020")]
        public void EachMoveKeyEditsItsNeighbour(UserActionEnum key, string edited)
        {
            var s = new Session(Bdh);
            s.On(TextOf(s, "StartDate"), UserActionEnum.Click);
            s.Act(UserActionEnum.TextChanged, "A1");

            // From StartDate holding A1: Tab and Ctrl+Right reach EndDate, ShiftTab and Ctrl+Left
            // reach Fields, Home reaches the function id and End reaches EndDate.
            s.Act(key);
            Assert.Equal(edited, s.EditText);
            // Whichever key is pressed, the typed A1 is kept in StartDate.
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", A1, \"12/31/2020\")", s.Formula);
        }

        [Fact]
        public void ClickingDoubleClickingOrTypingOnATokenEditsThatToken()
        {
            var s = new Session(Bdh);
            // The text of a single value is not selectable: the click stands for its parameter.
            s.On(TextOf(s, "StartDate"), UserActionEnum.Click);
            Assert.Equal("1/1/2020", s.EditText);

            s.On(TextOf(s, "Fields"), UserActionEnum.DoubleClick);
            Assert.Equal("PX_LAST", s.EditText);

            // Typing on the selected token: the manager writes the typed text into the token in edit.
            s.On(s.Parameter("Security"), UserActionEnum.Click);
            // Typing "M" replaces the whole Security value instead of appending to it, and the
            // edit moves onto that value's text token.
            s.On(s.Parameter("Security"), UserActionEnum.TypeOnToken, "M");
            Assert.Equal("=BDH(\"M\", \"PX_LAST\", \"1/1/2020\", \"12/31/2020\")", s.Formula);
            Assert.Same(TextOf(s, "Security"), s.Hierarchy.GetIsEditFbToken());
        }

        [Fact]
        public void ValuesOfANestedFunctionAreEditedInPlace()
        {
            var s = new Session("=BDP(BDP(\"IBM US Equity\",\"ID_ISIN\"),\"PX_LAST\")");
            // Last() picks the inner BDP, because the outer function comes first in the hierarchy.
            var inner = s.Hierarchy.GetTokensOfType<IFbFunctionToken>().Last();
            s.On(inner.Parameters.First().Values.First().ValueParts.First(), UserActionEnum.Click);
            s.Act(UserActionEnum.TextChanged, "A1");
            s.Act(UserActionEnum.Tab);

            Assert.Equal("=BDP(BDP(A1, \"ID_ISIN\"), \"PX_LAST\")", s.Formula);
            // Tab from the inner function's first value stays inside it and moves to its last
            // parameter, not to the outer one.
            Assert.Same(inner.Parameters.Last(), s.Hierarchy.GetIsEditFbToken().SeekUp<IFbParameterToken>());
        }

        [Fact]
        public void TabPastTheLastParameterOffersAnOptionalOneThenTextAfterTheFunction()
        {
            var s = new Session(Bdh);
            s.On(TextOf(s, "EndDate"), UserActionEnum.Click);
            s.Act(UserActionEnum.TextChanged, "B2");

            s.Act(UserActionEnum.Tab);
            // Tab past the last mandatory parameter edits the id token of an optional parameter.
            var idToken = Assert.IsAssignableFrom<IFbParameterIdToken>(s.Hierarchy.GetIsEditFbToken());
            Assert.False(idToken.Parameter.IsMandatory);
            // A second Tab reports EditOptionalParameterId and moves the edit to the text block
            // that is the hierarchy's last token, after the function.
            Assert.Equal(UserInputModeEnum.EditOptionalParameterId, s.Act(UserActionEnum.Tab).UserInputMode);
            Assert.IsAssignableFrom<IFbTextBlockToken>(s.Hierarchy.GetIsEditFbToken());
            Assert.Same(s.Hierarchy.Last(), s.Hierarchy.GetIsEditFbToken());
            // Skipping the optional parameter adds nothing to the formula, and B2 is written
            // unquoted.
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", \"1/1/2020\", B2)", s.Formula);
        }

        [Fact]
        public void ShiftTabBeforeTheFirstParameterEditsTheFunctionIdThenTextBeforeIt()
        {
            var s = new Session(Bdh);
            s.On(TextOf(s, "Security"), UserActionEnum.Click);

            // ShiftTab from the first value edits the function id, and a second ShiftTab reaches
            // the first token in the hierarchy, so text typed there lands between "=" and BDH.
            s.Act(UserActionEnum.ShiftTab);
            Assert.IsAssignableFrom<IFbFunctionIdToken>(s.Hierarchy.GetIsEditFbToken());
            s.Act(UserActionEnum.ShiftTab);
            Assert.Same(s.Hierarchy.First(), s.Hierarchy.GetIsEditFbToken());
            s.Act(UserActionEnum.TextChanged, "Price: ");
            Assert.Equal("=Price: BDH(\"IBM US Equity\", \"PX_LAST\", \"1/1/2020\", \"12/31/2020\")", s.Formula);

            // Before a nested function id the text stands in the outer value; Tab goes back to the id.
            s = new Session("=BDP(BDP(\"IBM US Equity\",\"ID_ISIN\"),\"PX_LAST\")");
            s.On(s.Hierarchy.GetTokensOfType<IFbFunctionToken>().Last().FunctionIdToken, UserActionEnum.Click);
            // ShiftTab from the inner id moves into text before it, and Tab from that text returns
            // to the id.
            s.Act(UserActionEnum.ShiftTab);
            s.Act(UserActionEnum.TextChanged, "1+");
            s.Act(UserActionEnum.Tab);
            Assert.IsAssignableFrom<IFbFunctionIdToken>(s.Hierarchy.GetIsEditFbToken());
        }

        [Fact]
        public void AnEmptyValueLeftBehindStaysInASingleValueParameterAndLeavesAMultiValueOne()
        {
            var s = new Session(Bdh);
            s.On(TextOf(s, "Security"), UserActionEnum.Click);
            s.Act(UserActionEnum.TextChanged, "");
            s.Act(UserActionEnum.CtrlRight);
            s.Act(UserActionEnum.CtrlRight);
            // Trace: the first Ctrl+Right goes from the emptied Security to PX_LAST, the second
            // opens an empty Fields value, and the third leaves Fields, dropping that value, for
            // StartDate.
            s.Act(UserActionEnum.CtrlRight);

            // Security is a single-value parameter, so its empty value stays and is written as "".
            Assert.Equal("=BDH(\"\", \"PX_LAST\", \"1/1/2020\", \"12/31/2020\")", s.Formula);
            Assert.Single(s.Parameter("Fields").Values);
            Assert.Equal("1/1/2020", s.EditText);
        }

        [Theory]
        [InlineData("StartDate", "A$1", "=BDH(\"IBM US Equity\", \"PX_LAST\", A$1, \"12/31/2020\")")]
        [InlineData("StartDate", "Q1 2020", "=BDH(\"IBM US Equity\", \"PX_LAST\", \"Q1 2020\", \"12/31/2020\")")]
        public void AReferenceOrRangeTypedAsAValueIsWrittenUnquoted(string parameterId, string text, string formula)
        {
            var s = new Session(Bdh);
            s.On(TextOf(s, parameterId), UserActionEnum.Click);
            s.Act(UserActionEnum.TextChanged, text);
            // Ctrl+Right leaves StartDate so the typed text is written: A$1 comes out unquoted
            // while "Q1 2020" is quoted.
            s.Act(UserActionEnum.CtrlRight);

            Assert.Equal(formula, s.Formula);
        }
    }
}
