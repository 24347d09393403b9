/*
 * Each test drives the function builder through a Session: it is built empty or from a cell
 * formula, fed user actions with Act or On, and then checked on its regenerated Formula, the token
 * in edit and the view-model actions that Act returns. The tests cover parsing a formula back into
 * tokens, narrowing the function list and picking from it, refusing an unknown id, saving on the
 * second Enter, and cancelling with Escape or Exit. Lookup reads the list's keys only after it has
 * finished the metadata lookup itself and pushed the result into the list view model, so no test
 * waits on the list's delayed search.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// Open on a cell, pick a function, write the formula back or cancel (jobs 1, 2, 16, 17).
    /// </summary>
    public class CoreJobTests
    {
        [Fact]
        public void OpeningOnACellParsesItsFormulaIntoTokens()
        {
            var bdh = new Session("=BDH(\"IBM US Equity\",\"PX_LAST\",\"1/1/2020\",\"12/31/2020\")");
            // The formula is written back with ", " between arguments, so the expected string
            // differs from the input only by those spaces.
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", \"1/1/2020\", \"12/31/2020\")", bdh.Formula);

            var bdp = new Session("=BDP(A1,\"PX_LAST\")");
            Assert.Equal("=BDP(A1, \"PX_LAST\")", bdp.Formula);
            // The unquoted A1 argument comes back as a single value with IsValueLiteral set, and
            // it stays unquoted in the formula above.
            Assert.True(bdp.Hierarchy.GetFirstFbFunctionToken().Parameters.First().Values.Single().IsValueLiteral);

            var fieldsAndOverride = new Session("=BDH(\"IBM US Equity\",\"PX_LAST,PX_OPEN\",\"1/1/2020\",\"12/31/2020\",\"Per=W\",\"EQY_FUND_CRNCY=EUR\")");
            // A comma inside one quoted argument splits it into separate values of the second
            // parameter: "PX_LAST,PX_OPEN" gives two values, rejoined as "PX_LAST, PX_OPEN" inside
            // the same quotes.
            Assert.Equal(new[] { "PX_LAST", "PX_OPEN" }, fieldsAndOverride.Hierarchy.GetFirstFbFunctionToken().Parameters.ElementAt(1).Values.Select(v => v.GetStringValue()));
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST, PX_OPEN\", \"1/1/2020\", \"12/31/2020\", \"Per=W\", \"EQY_FUND_CRNCY=EUR\")", fieldsAndOverride.Formula);

            // A saved search's variables, each its own override.
            var bsrch = new Session("=BSRCH(\"FI:MySearch\",\"variables=[a=1,b=2]\")");
            // Each name in the bracketed list is found as its own parameter id, with one value
            // each: a gives "1" and b gives "2".
            Assert.Equal(new[] { "1", "2" }, new[] { "a", "b" }.Select(id => bsrch.Parameter(id).Values.Single().GetStringValue()));
        }

        [Fact]
        public void TypingNarrowsTheListDownMovesAndTabPicksTheFunction()
        {
            var session = new Session();
            // Typing "B" only sets the edit token's text, so the test queues an EditContextChanged
            // action by hand and runs DoAutocompleteActions so the list is built.
            session.Act(UserActionEnum.TextChanged, "B");
            // The function list the Initialize step opens needs a host object; open the typed name's list as it would.
            session.Context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.EditContextChanged, Token = session.Context.EditToken });
            session.Resolve<IAutocomplete>().DoAutocompleteActions(session.Context);
            // Contains is used because a one-letter prefix matches many functions and only BQL's
            // presence is checked.
            Assert.Contains("BQL", Lookup(session));

            session.Act(UserActionEnum.TextChanged, "BD");
            // The list's search waits until typing pauses.
            var viewModelContext = new FunctionBuilderViewModelContext();
            session.Resolve<IAutocomplete>().GetViewModelContext(viewModelContext);
            // AcIsPending is true right after "BD", yet Lookup still returns the narrowed list
            // because it completes the lookup itself.
            Assert.True(viewModelContext.AcIsPending);
            // The matches keep this order, so Down moves from BDH to BDP and Tab accepts BDP, as
            // the formula below shows.
            Assert.Equal(new[] { "BDH", "BDP", "BDS" }, Lookup(session));
            session.Act(UserActionEnum.Down);
            session.Act(UserActionEnum.Tab);

            // Accepting BDP writes one empty quoted argument for each of its two parameters and
            // puts the edit on the Security parameter.
            Assert.Equal("=BDP(\"\", \"\")", session.Formula);
            Assert.Equal("Security", session.Hierarchy.GetIsEditFbToken().SeekUp<IFbParameterToken>().ParameterId);
        }

        [Theory]
        [InlineData("ZZZ")]
        [InlineData("")]
        public void AnUnknownOrEmptyFunctionIdIsRefusedWithABeep(string text)
        {
            var session = new Session();
            int beeps = 0;
            session.Resolve<IEventAggregator>().GetEvent<SoundEvent>().Subscribe(e => beeps++);
            session.Act(UserActionEnum.TextChanged, text);

            // For "ZZZ" and for empty text alike, Tab raises exactly one SoundEvent, keeps the
            // text inside "=…()" and leaves the function id token in edit.
            session.Act(UserActionEnum.Tab);
            Assert.Equal(1, beeps);
            Assert.Equal("=" + text + "()", session.Formula);
            Assert.IsAssignableFrom<IFbFunctionIdToken>(session.Hierarchy.GetIsEditFbToken());

            // Enter then returns no view-model actions, so the function is neither saved nor
            // closed.
            Assert.Empty(session.Act(UserActionEnum.Enter).ViewModelActions);
        }

        /// <summary>
        /// The OK button sends Enter to the token in edit: the first press takes the value's
        /// suggestion and moves on, the next one saves.
        /// </summary>
        [Fact]
        public void OkSavesTheFormulaAndClosesOnceTheFunctionIsComplete()
        {
            var session = new Session("=BDH(\"\",\"PX_LAST\",\"1/1/2020\",\"12/31/2020\")");
            session.On(session.Parameter("EndDate").Values.First().ValueParts.First(), UserActionEnum.Click);
            session.Act(UserActionEnum.Enter, session.EditText);
            // Security is empty in this formula, so even the second Enter on EndDate returns no
            // view-model actions.
            Assert.Empty(session.Act(UserActionEnum.Enter, session.EditText).ViewModelActions);

            session = new Session("=BDH(\"IBM US Equity\",\"PX_LAST\",\"1/1/2020\",\"12/31/2020\")");
            session.On(session.Parameter("EndDate").Values.First().ValueParts.First(), UserActionEnum.Click);
            session.Act(UserActionEnum.TextChanged, "12/31/2021");
            var first = session.Act(UserActionEnum.Enter, session.EditText);
            // The first Enter reaches the hierarchy as a Tab and returns no actions.
            Assert.Equal(UserActionEnum.Tab, first.UserActionData.UserAction);
            Assert.Empty(first.ViewModelActions);
            var context = session.Act(UserActionEnum.Enter, session.EditText);

            // Only the second Enter saves, returning SaveFunctionToTarget followed by Exit in that
            // order.
            Assert.Equal(new[] { ViewModelActionEnum.SaveFunctionToTarget, ViewModelActionEnum.Exit }, context.ViewModelActions.Select(a => a.Action).ToArray());
            // The formula is built from the TokenHierarchy returned with the actions, so this
            // checks that what the save carries holds the new end date.
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", \"1/1/2020\", \"12/31/2021\")", session.Resolve<IExpressionFormatter>().FormatAsExcelExpression(context.TokenHierarchy));
        }

        [Fact]
        public void EscapeUndoesTheEditThenAbandonsAndExitsAsCancelDoes()
        {
            var abandonAndExit = new[] { ViewModelActionEnum.AbandonEditToTarget, ViewModelActionEnum.Exit };
            var session = new Session();
            session.Act(UserActionEnum.TextChanged, "BDP");
            session.Act(UserActionEnum.Tab);
            session.Act(UserActionEnum.TextChanged, "IBM");

            // The first Escape returns no actions and undoes the typed "IBM", restoring the state
            // right after Tab: empty arguments, with Security in edit.
            Assert.Empty(session.Act(UserActionEnum.Escape).ViewModelActions);
            Assert.Equal("=BDP(\"\", \"\")", session.Formula);
            Assert.Equal("Security", session.Hierarchy.GetIsEditFbToken().SeekUp<IFbParameterToken>().ParameterId);
            // A second Escape then abandons the edit and exits.
            Assert.Equal(abandonAndExit, session.Act(UserActionEnum.Escape).ViewModelActions.Select(a => a.Action).ToArray());

            session = new Session();
            // With nothing typed, the very first Escape already abandons and exits.
            Assert.Equal(abandonAndExit, session.Act(UserActionEnum.Escape).ViewModelActions.Select(a => a.Action).ToArray());

            session = new Session();
            session.Act(UserActionEnum.TextChanged, "BDP");
            session.Act(UserActionEnum.Tab);
            session.Act(UserActionEnum.TextChanged, "IBM");
            // Exit skips the undo step: even with "IBM" still typed it abandons and exits at once.
            Assert.Equal(abandonAndExit, session.Act(UserActionEnum.Exit).ViewModelActions.Select(a => a.Action).ToArray());
        }

        /// <summary>
        /// The list's keys once its lookup is in. Under Mono the lookup can't come back through
        /// Dispatcher.Invoke (not implemented), so it is handed over as AwaitAsyncUpdate hands it.
        /// </summary>
        private static string[] Lookup(Session session)
        {
            var list = (AutocompleteListViewModel)((AutocompleteControllerViewModel)session.Resolve<IAutocomplete>()).AutocompleteDisplay;
            var helper = session.Resolve<ModelMetadataHelper>();
            // The function from BeginGetDisplayValuesFunc is invoked at once for the edit token,
            // and its result goes through EndGetDisplayValues straight into ProcessUpdate.
            list.ProcessUpdate(helper.EndGetDisplayValues(helper.BeginGetDisplayValuesFunc(session.Context.EditToken)()));
            // OfType keeps only key-and-description matches and drops any other entries before the
            // keys are read.
            return list.GetCurrentMatches().OfType<KeyDescriptionTupleViewModel>().Select(m => m.Key).ToArray();
        }
    }
}
