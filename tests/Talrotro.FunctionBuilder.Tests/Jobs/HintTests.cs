/*
 * Checks what the user sees while building a formula: the hint line, the prompt with the current
 * parameter in bold, the error marked on an empty mandatory parameter, and the extended
 * description under a saved search. Each test plays user actions into a Session and then does by
 * hand what the view model would do next. Hint copies the session's token hierarchy into token
 * view models and builds the view model context from the selected token. It then passes that
 * context through the autocomplete, the hint manager and the prompt, in that order.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Text;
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
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// Hints and the prompt, errors and warnings, extended descriptions. The main view model and
    /// HintViewModel can't load under Mono, so the tests take the hint route up to what the hint
    /// processor and the prompt make of the view model context.
    /// </summary>
    public class HintTests
    {
        /// <summary>
        /// The hint expected once a function's first parameter is in edit with Auto-Complete on.
        /// </summary>
        private const string AutocompleteOn = "‘Auto-Complete’ is on. To reference a cell, click on the cell or Ctrl+Q to switch ‘Auto-Complete’ off. Tab/Shift-Tab to navigate.";

        [Fact]
        public void AfterTabOnAFunctionNameTheHintAndPromptDescribeItsFirstParameter()
        {
            var session = new Session();
            session.Act(UserActionEnum.TextChanged, "BDP");
            session.Act(UserActionEnum.Tab);

            Assert.Equal(AutocompleteOn, Hint(session).HintText);
            var runs = ((PromptViewModel)session.Resolve<IPrompt>()).PromptTextRuns;
            // The prompt is split into runs: the function id, the brackets, each parameter name
            // and the separators between them. Security is the only bold run because it is the
            // parameter now in edit.
            Assert.Equal(new[] { "BDP", "(", "Security", ", ", "Fields", ")" }, runs.Select(r => r.Text));
            Assert.Equal("Security", runs.Single(r => r.Decorations == TextDecorationEnum.Bold).Text);
        }

        [Fact]
        public void AfterANonEditActionAMandatoryParameterWithoutValueIsMarked()
        {
            var session = new Session();
            session.Act(UserActionEnum.TextChanged, "BDP");
            session.Act(UserActionEnum.Tab);
            session.Act(UserActionEnum.TextChanged, "IBM US Equity");
            session.Act(UserActionEnum.Tab);
            // Escape is a non-edit action: it ends editing, so the returned context has no edit
            // token.
            var context = session.Act(UserActionEnum.Escape);
            Assert.Null(context.EditToken);

            // The view model applies the context, then the manager starts the check in the background.
            var tokens = session.Resolve<FbTokenHierarchyViewModel>();
            // Copies the context's hierarchy into the token view models that the errors processor
            // will mark.
            tokens.GetValuesFrom(context.TokenHierarchy);
            session.Resolve<UserActionManager>().ViewModel = new ViewModelStandIn { TokenHierarchyViewModel = tokens };
            var update = new Action<UserActionContext, long, Func<long>, object>(session.Resolve<UserActionManager>().ErrorsAndWarningsProcessor.UpdateErrorsAndWarnings);
            // BeginInvoke runs the update on a thread pool thread, and EndInvoke blocks until it
            // ends, so the marks are in place before the asserts.
            update.EndInvoke(update.BeginInvoke(context, 1, () => 1, new object(), null, null));

            var marked = tokens.EnumerateTokens().Where(t => t.HasError).ToList();
            // Security got a value, so only the empty mandatory Fields parameter is marked.
            Assert.Equal("Fields", ((IFbParameterTokenViewModel)marked.Single()).ParameterId);
            Assert.Equal("Fields needs a value.", marked.Single().ErrorText);
        }

        [Fact]
        public void ShowMoreOnASavedSearchShowsItsCriteriaUnderIt()
        {
            var session = new Session();
            session.Act(UserActionEnum.TextChanged, "BSRCH");
            session.Act(UserActionEnum.Tab);
            session.Act(UserActionEnum.TextChanged, "FI:US");
            var list = (AutocompleteListViewModel)((AutocompleteControllerViewModel)session.Resolve<IAutocomplete>()).AutocompleteDisplay;
            var helper = session.Resolve<ModelMetadataHelper>();
            // The search function for the edit token is started and its display values are handed
            // to ProcessUpdate by hand.
            list.ProcessUpdate(helper.EndGetDisplayValues(helper.BeginGetDisplayValuesFunc(session.Context.EditToken)()));
            var item = list.SelectedMatch;
            // The first match for "FI:US" becomes the selected item.
            Assert.Equal("FI:USTreasuries", item.Key);

            // Under Mono Dispatcher.BeginInvoke(Delegate, priority, args) is not implemented, so
            // UserActionSender stops there; the manager's handler can't run either (it names
            // MessageBox). The test hands on what would be sent.
            session.Resolve<UserActionManager>().Dispose();
            UserActionData sent = null;
            // Catches the action data the toggle sends on.
            session.Resolve<IEventAggregator>().GetEvent<UserActionEvent>().Subscribe(data => sent = data);
            // ToggleShowMore has set the placeholder text by the time the dispatcher call throws.
            // The exception is swallowed so that the rest of the route can be driven by hand.
            try
            {
                session.Act(UserActionEnum.ToggleShowMore);
            }
            catch (NotImplementedException)
            {
            }
            Assert.Equal("Getting details...", item.ExtendedDescription);
            // Freight carries the id of the item whose details are wanted.
            session.Act(new UserActionData { UserAction = UserActionEnum.GetExtendedDescription, Freight = item.Id });
            // Pumps until the subscription has received the data. No time limit is passed here.
            Session.Pump(() => sent != null);
            // Feeding the sent data back through the session does what the manager's handler would
            // have done, putting the criteria text on the item.
            session.Act(sent);

            Assert.True(item.DoShowExtendedDescription);
            Assert.Equal("Criteria:\nIssuer = US Treasury N/B\nCoupon Type = Fixed", item.ExtendedDescription);
        }

        [Theory]
        [InlineData(null, "Type a function name eg., 'BDP', 'BDH'. Press {key}<Tab>{0} to continue.")]
        [InlineData("BSRCH", "Type a Search, or click a cell. Press {key}<Tab>{0} to continue.")]
        public void TheHintOfATypedFunctionIdOrOfAParameterWithNoProcessorOfItsOwn(string functionId, string hint)
        {
            var session = new Session();
            // With no function id nothing is typed, so the hint asks for a function name. After
            // BSRCH and Tab, the first parameter is in edit, and its hint is the general one for a
            // parameter without a processor of its own.
            if (functionId != null)
            {
                session.Act(UserActionEnum.TextChanged, functionId);
                session.Act(UserActionEnum.Tab);
            }

            Assert.Equal(hint, Hint(session).HintText);
        }

        [Theory]
        [InlineData("hello", "text block", "Type text. Press {key}<Tab>{0} to continue.")]
        [InlineData("=BDP(\"IBM US Equity\",\"PX_LAST\",\"EQY_FUND_CRNCY\",\"USD\")", "last value", "Type a value for the override, or click a cell. Press {key}<Tab>{0} to continue.")]
        [InlineData("=BDH(\"IBM US Equity\",\"BEST_EPS\",\"1/1/2020\",\"12/31/2020\")", "after the last parameter", "Type an overide, or click a cell. Press {key}<Tab>{0} to continue.")]
        public void TheHintOfATextBlockAnOverrideValueOrANewOptionalParameterId(string formula, string where, string hint)
        {
            var session = new Session(formula);
            // Plain text has no function token, so last is null. Only the text block case uses
            // such a formula, and it never reads last.
            var last = session.Hierarchy.GetFirstFbFunctionToken()?.Parameters.Last();
            // The text block case clicks the hierarchy's first token, the override case clicks the
            // value of the last parameter, and the third case clicks the last parameter itself.
            var clicked = where == "text block" ? session.Hierarchy.First() : where == "last value" ? last.Values.First() : (IFbToken)last;
            session.Act(new UserActionData { UserAction = UserActionEnum.Click }, clicked);
            if (where == "after the last parameter")
            {
                // A new parameter, its id in edit.
                session.Act(new UserActionData { UserAction = UserActionEnum.CtrlRight });
            }

            Assert.Equal(hint, Hint(session).HintText);
        }

        /// <summary>
        /// What FunctionBuilderViewModel.DoGenerateHint does once the context is applied: the
        /// token view models, the context GetViewModelContext makes of them, the hint, the prompt.
        /// </summary>
        private static IFunctionBuilderViewModelContext Hint(Session session)
        {
            var tokens = session.Resolve<FbTokenHierarchyViewModel>();
            // The view models are filled from the session's current hierarchy on each call, so the
            // hint reflects every action played so far.
            tokens.GetValuesFrom(session.Hierarchy);
            // The selected token is the first view model marked selected. The function and
            // parameter tokens are then the selected token itself or its nearest parent of the
            // wanted type.
            var context = new FunctionBuilderViewModelContext { HostingApp = HostingAppEnum.Excel, SelectedToken = tokens.GetMatchingTokens(t => t.IsSelected).FirstOrDefault() };
            context.FunctionToken = context.SelectedToken as IFbFunctionTokenViewModel ?? context.SelectedToken.GetParentOfType<IFbFunctionTokenViewModel>();
            // The edit token is the first text token in edit among the selected token's tokens.
            context.EditToken = context.SelectedToken.EnumerateTokens().OfType<IFbTextTokenViewModel>().FirstOrDefault(t => t.IsEdit);
            context.ParameterToken = context.SelectedToken as IFbParameterTokenViewModel ?? context.SelectedToken.GetParentOfType<IFbParameterTokenViewModel>();
            // The autocomplete adds its part to the context before the hint manager and the prompt
            // read it.
            session.Resolve<IAutocomplete>().GetViewModelContext(context);
            session.Resolve<IHintManager>().GenerateHint(context);
            session.Resolve<IPrompt>().Update(context);
            return context;
        }

        /// <summary>Where the main view model stands for the errors processor: its token view models.</summary>
        private class ViewModelStandIn : IFunctionBuilderViewModel
        {
            /// <summary>
            /// The tests set only TokenHierarchyViewModel. Every other member is an empty
            /// auto-property or a method that does nothing, present to meet the interface.
            /// </summary>
            public IFbLogger Logger { get; set; }
            public IEventAggregator EventAggregator { get; set; }
            public FbTokenHierarchyViewModel TokenHierarchyViewModel { get; set; }
            public UserActionManager ActionManager { get; set; }
            public IHost Host { get; set; }
            public IAutocomplete Autocomplete { get; set; }
            /// <summary>
            /// Get-only, so it stays at the enum's default value.
            /// </summary>
            public AutocompleteDisplayEnum CurrentAutocompleteDisplay { get; }
            public IPrompt Prompt { get; set; }
            public TokenDisplayModeEnum TokenDisplayMode { get; set; }
            public IAutocompleteActionOnSelect AutocompleteActionOnSelect { get; set; }
            public TestViewModel TestVm { get; set; }
            public bool IsOkButtonEnabled { get; set; }
            public bool IsAdornerVisible { get; set; }
            /// <summary>
            /// Adding or removing a handler does nothing, so no handler is ever kept.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public void Initialize() { }
            public void Initialize(IFbTokenHierarchy tokenHierarchy) { }
            public void InitializeSynchronous() { }
            public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext) { }
            public void ApplyUserActionContext(UserActionContext context) { }
            public void SetExternalValues(System.Collections.Generic.IEnumerable<ExternalValue> externalValues) { }
            public void Dispose() { }
        }
    }
}
