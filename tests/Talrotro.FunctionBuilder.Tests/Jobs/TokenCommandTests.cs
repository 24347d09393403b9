/*
 * Tests commands on one token of a parsed BDH formula through Session. They insert and append text
 * and functions around a function, delete values and text, cycle the display mode with values
 * resolved from a Spreadsheet, cycle F4 anchors, and react to a cell picked in the spreadsheet.
 * Route is a shorter Session.Act. It does not unmark tokens, carry the save state, run
 * autocomplete actions or replace s.Hierarchy. The context menu test uses ContextMenuViewModel
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.DataServer;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ExternalValueManagement;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Menu;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// Token commands (jobs 12 to 15). Ctrl+Q (ToggleQuote reads its host object) and the context
    /// menu (its freight holds a WPF element) can't run under Mono.
    /// </summary>
    public class TokenCommandTests
    {
        /// <summary>
        /// A four-argument BDH. Its StartDate and EndDate are quoted text values.
        /// </summary>
        private const string Bdh = "=BDH(\"IBM US Equity\",\"PX_LAST\",\"1/1/2020\",\"12/31/2020\")";

        /// <summary>
        /// The session's route up to the autocomplete actions, which here send a user action through
        /// the dispatcher (Dispatcher.BeginInvoke with arguments is not implemented under Mono).
        /// </summary>
        private static UserActionContext Route(Session s, UserActionEnum action, string text)
        {
            var autocompleteContext = new AutocompleteContext();
            s.Resolve<IAutocomplete>().SetPropertiesInAutocompleteContext(autocompleteContext);
            var context = s.Resolve<IUserActionAnalyzer>().CreateUserActionContext(s.Hierarchy, new UserActionData { UserAction = action, Text = text }, null, autocompleteContext, false);
            // Unlike Session.Act, the text is always written, so this assumes the context has an
            // edit token.
            context.EditToken.Text = text;
            Session.UpdateUserActionContext.Invoke(s.Resolve<UserActionManager>(), new object[] { context });
            return context;
        }

        [Fact]
        public void InsertAndAppendPutTextAndAFunctionAroundTheFunction()
        {
            var s = new Session(Bdh);
            // With the function id clicked, InsertToken opens a text token before the function.
            // Tab then moves the edit back to the function id.
            s.On(s.Hierarchy.GetFirstFbFunctionToken().FunctionIdToken, UserActionEnum.Click);
            s.Act(UserActionEnum.InsertToken);
            s.Act(UserActionEnum.TextChanged, "Total: ");
            s.Act(UserActionEnum.Tab);
            Assert.Equal("BDH", s.EditText);

            // The first append adds text after the function. The second adds another token after
            // that text, and typing BDP with Tab makes it a function with two empty arguments.
            s.Act(UserActionEnum.AppendToken);
            s.Act(UserActionEnum.TextChanged, " and ");
            s.Act(UserActionEnum.AppendToken);
            s.Act(UserActionEnum.TextChanged, "BDP");
            s.Act(UserActionEnum.Tab);

            Assert.Equal("=Total: BDH(\"IBM US Equity\", \"PX_LAST\", \"1/1/2020\", \"12/31/2020\") and BDP(\"\", \"\")", s.Formula);
        }

        /// <summary>
        /// Each right-click filters the one token menu to the token's enabled actions; Enter runs the
        /// selected item.
        /// </summary>
        [Fact]
        public void TheTokenMenuSelectsAnItemItShows()
        {
            var menu = new ContextMenuViewModel();
            // One menu holds all three items. Each filter passes a single enabled action.
            menu.AllMenuItems.AddRange(new[] { UserActionEnum.InsertToken, UserActionEnum.AppendToken, UserActionEnum.Delete }.Select(a => new ContextMenuItemViewModel { UserAction = a }));

            // Delete comes twice so that the menu can be seen to select an item again after
            // another filter has run.
            foreach (var enabled in new[] { UserActionEnum.Delete, UserActionEnum.InsertToken, UserActionEnum.Delete })
            {
                menu.FilterMenuItems(new[] { enabled });
                Assert.Equal(enabled, menu.SelectedMenuItem.UserAction);
            }
        }

        [Fact]
        public void DeleteRemovesAValueClearsTheLastOneAndRemovesText()
        {
            var s = new Session(Bdh);
            // CtrlRight adds a value after the edited one, so Fields ends up holding PX_LAST,
            // PX_OPEN and PX_HIGH, and the second value is then clicked.
            s.On(s.Parameter("Fields").Values.First().ValueParts.First(), UserActionEnum.Click);
            s.Act(UserActionEnum.CtrlRight);
            s.Act(UserActionEnum.TextChanged, "PX_OPEN");
            s.Act(UserActionEnum.CtrlRight);
            s.Act(UserActionEnum.TextChanged, "PX_HIGH");
            s.On(s.Parameter("Fields").Values.ElementAt(1), UserActionEnum.Click);

            // Deleting PX_OPEN moves the edit to the next value. Deleting that moves it back to
            // PX_LAST, and deleting the last value clears it to empty rather than removing it.
            s.Act(UserActionEnum.Delete);
            Assert.Equal(new[] { "PX_LAST", "PX_HIGH" }, s.Parameter("Fields").Values.Select(v => v.GetStringValue()));
            Assert.Equal("PX_HIGH", s.EditText);
            s.Act(UserActionEnum.Delete);
            Assert.Equal("PX_LAST", s.EditText);
            s.Act(UserActionEnum.Delete);
            Assert.Equal("", s.EditText);
            Assert.Single(s.Parameter("Fields").Values);
            Assert.Equal("=BDH(\"IBM US Equity\", \"\", \"1/1/2020\", \"12/31/2020\")", s.Formula);

            s.On(s.Hierarchy.GetFirstFbFunctionToken().FunctionIdToken, UserActionEnum.Click);
            s.Act(UserActionEnum.InsertToken);
            s.Act(UserActionEnum.TextChanged, "Total: ");
            // Delete on inserted text removes the whole text token and puts the function id back
            // in edit.
            s.Act(UserActionEnum.Delete);
            Assert.Equal("=BDH(\"IBM US Equity\", \"\", \"1/1/2020\", \"12/31/2020\")", s.Formula);
            Assert.Equal("BDH", s.EditText);
        }

        [Fact]
        public void ShiftF12CyclesTheDisplayModeAndTheSpreadsheetResolvesTheValues()
        {
            var s = new Session("=BDH(A1,\"PX_LAST\",\"1/1/2020\",\"12/31/2020\")");
            ((Spreadsheet)s.Resolve<IExternalValueService>()).Cells["A1"] = "IBM US Equity";
            var manager = s.Resolve<UserActionManager>();
            IEnumerable<ExternalValue> resolved = null;
            // The manager hands results to the main view model, which can't load under Mono.
            s.Resolve<IExternalValueManager>().ResultHandler = evs => resolved = evs.ToList();
            s.On(s.Parameter("Fields"), UserActionEnum.Click);

            var context = s.Act(UserActionEnum.CycleDisplayMode);
            Assert.Equal(ViewModelActionEnum.CycleDisplayMode, context.ViewModelActions.Single().Action);
            // RequestExternalValues is private and resolves asynchronously, so the pump waits, by
            // default for up to ten seconds, until the handler has run.
            typeof(UserActionManager).GetMethod("RequestExternalValues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { context });
            Session.Pump(() => resolved != null);

            // Matches a result to a parameter's first value by UniqueIdentifier. Single throws on
            // no match or on two matches.
            string Shown(string id) => resolved.Single(ev => ev.UniqueIdentifier == s.Parameter(id).Values.First().UniqueIdentifier).ResolvedValue;
            // The reference shows its cell's contents, and the literal field shows as it is.
            Assert.Equal("IBM US Equity", Shown("Security"));
            Assert.Equal("PX_LAST", Shown("Fields"));
        }

        /// <summary>
        /// Four presses go from fully absolute, to row-only, to column-only, and back to relative.
        /// For a range, both ends change together.
        /// </summary>
        [Theory]
        [InlineData("A1", "$A$1 A$1 $A1 A1")]
        [InlineData("B1:C3", "$B$1:$C$3 B$1:C$3 $B1:$C3 B1:C3")]
        public void F4CyclesTheAnchorsOfAReferenceOrRange(string reference, string cycle)
        {
            var s = new Session(Bdh);
            s.On(s.Parameter("StartDate").Values.First().ValueParts.First(), UserActionEnum.Click);
            s.Act(UserActionEnum.TextChanged, reference);

            // Select is lazy, so the four presses run in order only when string.Join enumerates
            // texts. Enumerating it again would press four more times.
            var texts = Enumerable.Range(0, 4).Select(i => { s.Act(UserActionEnum.ExcelF4Function); return s.EditText; });
            Assert.Equal(cycle, string.Join(" ", texts));
            // After the full cycle, the formula holds the original reference unquoted.
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", " + reference + ", \"12/31/2020\")", s.Formula);
        }

        [Fact]
        public void ACellPickedInTheSpreadsheetReplacesTheEditedValueOrMovesTheBuilder()
        {
            var s = new Session(Bdh);
            s.On(s.Parameter("StartDate").Values.First().ValueParts.First(), UserActionEnum.Click);
            // With a value in edit, the picked cell replaces it directly. No view model action
            // results, and a single autocomplete action toggles the literal value editor.
            var context = Route(s, UserActionEnum.SelectionChangeInExcel, "$D$4");
            Assert.Empty(context.ViewModelActions);
            Assert.Equal(AutocompleteViewModelActionEnum.ToggleLiteralValueEditor, context.AutocompleteActions.Single().Action);
            Assert.Equal("=BDH(\"IBM US Equity\", \"PX_LAST\", $D$4, \"12/31/2020\")", s.Formula);

            s.On(s.Hierarchy.GetFirstFbFunctionToken().FunctionIdToken, UserActionEnum.Click);
            // With the function id in edit, a picked cell becomes a SwitchExcelTargetCell action
            // that carries the address as its text.
            var action = s.Act(UserActionEnum.SelectionChangeInExcel, "Sheet1!E5").ViewModelActions.Single();
            Assert.Equal(ViewModelActionEnum.SwitchExcelTargetCell, action.Action);
            Assert.Equal("Sheet1!E5", action.Text);
        }
    }
}
