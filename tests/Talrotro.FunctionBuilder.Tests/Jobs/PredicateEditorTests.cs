/*
 * Tests the BCHAIN Filter predicate editor. EditingFilter double-clicks the Filter value, which
 * moves the autocomplete controller to the predicate editor display. Type then parses the text,
 * takes the token context at the caret at the end of the text and publishes it on
 * PredicateElementTokenContextEvent. It pumps the dispatcher for up to two seconds until the
 * suggestion list fills. Offered reads the keys back in list order, so the tests check both the
 * content and the order of each element's list. The last theory calls DateStringValidator
 * directly.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Services.BChain;
using Talrotro.FunctionBuilder.UI.Controls.BChain;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    public class PredicateEditorTests
    {
        /// <summary>Double-clicks the Filter value of a BCHAIN of options, which puts it in edit.</summary>
        private static Session EditingFilter()
        {
            // The empty third argument gives the Filter parameter an empty value to edit.
            var s = new Session("=BCHAIN(\"SPX Index\",\"OPTIONS\",\"\")");
            s.On(s.Parameter("Filter").Values.First(), UserActionEnum.DoubleClick);
            return s;
        }

        /// <summary>
        /// Publishes what the predicate editor's controller publishes for the text with the caret at
        /// its end (the controller itself names WPF types), then lets the list fill.
        /// </summary>
        private static BChainPredicateAutocompleteViewModel Type(Session s, string text, params string[] errors)
        {
            // The parser must parse the text before it can give the element context at a caret
            // position.
            var parser = s.Resolve<BChainGrammarParser>();
            parser.Parse(text);
            var context = parser.GetPredicateElementTokenContext(text.Length);
            // Error messages ride on the context, so each publication replaces the previous set.
            // Passing none clears them.
            context.ErrorMessages = errors;
            var editor = (BChainPredicateAutocompleteViewModel)((AutocompleteControllerViewModel)s.Resolve<IAutocomplete>()).AutocompleteDisplay;
            // Clearing first makes the pump below wait for this publication's list rather than the
            // last one. If the list stays empty, the pump runs to its full two-second deadline.
            editor.AutocompleteListVm.Matches.Clear();
            s.Resolve<IEventAggregator>().GetEvent<PredicateElementTokenContextEvent>().Publish(new PredicateElementTokenEventData { Context = context });
            Session.Pump(() => editor.AutocompleteListVm.Matches.Any(), 2000);
            return editor;
        }

        /// <summary>
        /// Only KeyDescriptionTupleViewModel matches are kept, keyed by Key, in the order the list
        /// holds them.
        /// </summary>
        private static string[] Offered(BChainPredicateAutocompleteViewModel editor) =>
            editor.AutocompleteListVm.Matches.OfType<KeyDescriptionTupleViewModel>().Select(m => m.Key).ToArray();

        [Fact]
        public void FilterEditorOffersTheNextElementAndWritesThePredicate()
        {
            var s = EditingFilter();
            // The double-click has switched to the predicate editor display, and save is off while
            // the filter is being edited.
            Assert.Equal(AutocompleteDisplayEnum.AcBqlPredicateEditor, ((AutocompleteControllerViewModel)s.Resolve<IAutocomplete>()).CurrentAutocompleteDisplay);
            Assert.False(s.Context.IsSaveEnabled);

            // After a logical operator come the fields of the chain type.
            var editor = Type(s, "PX_LAST > 100 and ");
            // After "and", fields are offered. STRIKE_PX is in the list and FUT_CONT_SIZE is not,
            // so the list depends on the chain type, OPTIONS.
            Assert.Contains("STRIKE_PX", Offered(editor));
            Assert.DoesNotContain("FUT_CONT_SIZE", Offered(editor));

            // Accepting a field hands it to the text editor, to go at the end.
            PredicateElementAutocompleteEventData accepted = null;
            // The subscription comes before the selection so that the single accept event is
            // caught.
            s.Resolve<IEventAggregator>().GetEvent<PredicateElementAutocompleteEvent>().Subscribe(d => accepted = d);
            editor.AutocompleteListVm.DoSelect(editor.AutocompleteListVm.Matches.OfType<KeyDescriptionTupleViewModel>().First(m => m.Key == "STRIKE_PX"));
            editor.AutocompleteSelect();
            Assert.Equal("STRIKE_PX", accepted.Text);
            Assert.Null(accepted.CurrentTerminalNode);

            // Shift+Tab at the first element leaves the editor with its text.
            s.Act(UserActionEnum.ShiftTab, "PX_LAST > 100 and STRIKE_PX > 50");

            // The formatter separates arguments with ", ". Leaving the editor turns save back on.
            Assert.Equal("=BCHAIN(\"SPX Index\", \"OPTIONS\", \"PX_LAST > 100 and STRIKE_PX > 50\")", s.Formula);
            Assert.True(s.Context.IsSaveEnabled);
        }

        [Fact]
        public void FilterEditorOpenedAgainAcceptsASuggestionOnce()
        {
            var s = EditingFilter();
            Type(s, "PX_LAST > 100 and ");
            // Editing Security and then Filter again closes and reopens the predicate editor on
            // the same session.
            s.On(s.Parameter("Security").Values.First(), UserActionEnum.DoubleClick);
            s.On(s.Parameter("Filter").Values.First(), UserActionEnum.DoubleClick);
            Type(s, "PX_LAST > 100 and ");

            int accepted = 0;
            var events = s.Resolve<IEventAggregator>();
            // accepted counts every PredicateElementAutocompleteEvent, so a second handler left
            // over from the first opening would raise the count above one.
            events.GetEvent<PredicateElementAutocompleteEvent>().Subscribe(d => accepted++);
            // Down moves onto the first suggestion, and AcceptAutocomplete accepts it.
            events.GetEvent<PredicateElementTokenContextEvent>().Publish(new PredicateElementTokenEventData { UserAction = PredicateElementUserActionEnum.Down });
            events.GetEvent<PredicateElementTokenContextEvent>().Publish(new PredicateElementTokenEventData { UserAction = PredicateElementUserActionEnum.AcceptAutocomplete });
            Assert.Equal(1, accepted);
        }

        /// <summary>
        /// Each row is the text before the caret and its expected keys, space-joined in order.
        /// "PX_LAST &gt; " expects no list, and empty text offers the logical operators and "(".
        /// </summary>
        [Theory]
        [InlineData("PX_LAST ", "== != < <= > >=")]
        [InlineData("PX_LAST >", "> >=")]
        [InlineData("OPT_IS_WEEKLY == ", "true false")]
        [InlineData("OPT_PUT_CALL == ", "Call Put")]
        [InlineData("PX_LAST > ", "")]
        [InlineData("PX_LAST > 100 ", "AND OR")]
        [InlineData("", "AND OR (")]
        public void EachElementOffersItsOwnList(string text, string offered)
        {
            var editor = Type(EditingFilter(), text);

            Assert.Equal(offered, string.Join(" ", Offered(editor)));
            // The list display shows exactly when something is offered. Otherwise the editor shows
            // another display.
            Assert.Equal(offered != "", editor.BChainPredicateAutocompleteDisplay == BChainPredicateAutocompleteDisplayEnum.AutocompleteList);
        }

        [Fact]
        public void ErrorsShowTheFirstMessageUntilThePredicateParses()
        {
            var s = EditingFilter();

            // With two messages, only the first appears in Messages.
            var editor = Type(s, "(PX_LAST > 100 ", "The Filter syntax is currently invalid.", "Are you missing a close parenthesis?");
            Assert.True(editor.HasErrors);
            Assert.Equal("The Filter syntax is currently invalid.", editor.Messages);

            // The same editor is reused. Publishing balanced text without messages clears
            // HasErrors and shows the OK text.
            Type(s, "(PX_LAST > 100) ");
            Assert.False(editor.HasErrors);
            Assert.Equal("Filter Syntax is OK.", editor.Messages);
        }

        /// <summary>
        /// Year-first dates with "-" or "/" pass as absolute. A month-first date and the
        /// non-existent 30 February do not. "-12D" passes as relative, and "2y" passes as neither.
        /// </summary>
        [Theory]
        [InlineData("2024-01-31", true, false)]
        [InlineData("2024/01/31", true, false)]
        [InlineData("01/31/2024", false, false)]
        [InlineData("2024-02-30", false, false)]
        [InlineData("-12D", false, true)]
        [InlineData("2y", false, false)]
        public void DateValuesAreIsoDatesOrRelativeDates(string value, bool absolute, bool relative)
        {
            Assert.Equal(absolute, DateStringValidator.ValidateAbsoluteDateString(value));
            Assert.Equal(relative, DateStringValidator.ValidateRelativeDateString(value));
        }
    }
}
