/*
 * Tests the route from user action to processor steps. DispatcherFunctionProvider maps an action
 * and an input mode to a list of UserInputFunctionEnum steps, and each step maps to a processor.
 * Lists walks every action and mode pair the provider answers for. The Enter test builds a context
 * with a chosen autocomplete display and runs the manager's private UpdateUserActionContext
 * through reflection, so no view model is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// The routing table, DispatcherFunctionProvider, with the processors the start registers.
    /// </summary>
    public class RoutingTests
    {
        /// <summary>
        /// While a suggestion list shows, Enter is rerun as Tab, which moves the edit on to Fields.
        /// With the list inactive, Enter stays Enter: it saves to the target and leaves nothing in
        /// edit.
        /// </summary>
        [Theory]
        [InlineData(AutocompleteDisplayEnum.AcList, UserActionEnum.Tab, "Fields")]
        [InlineData(AutocompleteDisplayEnum.AcInactive, UserActionEnum.Enter, null)]
        public void EnterReplaysAsTabOnlyWhileASuggestionListShows(AutocompleteDisplayEnum display, UserActionEnum becomes, string editedParameter)
        {
            var session = new Session();
            // Typing BDP and pressing Tab completes the function and puts a single parameter value
            // in edit. That gives the EditSingleValueParameter mode asserted below.
            session.Act(UserActionEnum.TextChanged, "BDP");
            session.Act(UserActionEnum.Tab);
            // The hierarchy is shared with the session, and the autocomplete state is the test
            // row's display, not the controller's.
            var context = session.Resolve<IUserActionAnalyzer>().CreateUserActionContext(session.Hierarchy, new UserActionData { UserAction = UserActionEnum.Enter }, null,
                new AutocompleteContext { CurrentAutocompleteDisplay = display }, false);
            context.IsSaveEnabled = true; // an enabled OK button, so a plain Enter saves
            Assert.Equal(UserInputModeEnum.EditSingleValueParameter, context.UserInputMode);

            // The method is private, so it is called through reflection. It changes the context in
            // place.
            Session.UpdateUserActionContext.Invoke(session.Resolve<UserActionManager>(), new object[] { context });

            Assert.Equal(becomes, context.UserActionData.UserAction);
            // SeekUp goes from the edited token to its parameter. The null-conditional gives null
            // when no token is in edit.
            Assert.Equal(editedParameter, context.TokenHierarchy.GetIsEditFbToken()?.SeekUp<IFbParameterToken>().ParameterId);
            Assert.Equal(editedParameter == null, context.ViewModelActions.Any(a => a.Action == ViewModelActionEnum.SaveFunctionToTarget));
        }

        [Fact]
        public void EveryActionAStepSwitchesToHasItsOwnListInThatMode()
        {
            var session = new Session();
            var provider = session.Resolve<DispatcherFunctionProvider>();
            // The ReinitializeContextForAction calls in UserInput/Processor: no Any fallback there.
            var switches = new Dictionary<UserInputFunctionEnum, UserActionEnum> { { UserInputFunctionEnum.EnterInEdit, UserActionEnum.Tab } };

            foreach (var (action, mode, functions) in Lists(provider))
            {
                foreach (var function in functions.Where(switches.ContainsKey))
                {
                    // For every list holding such a step, the target action must also have a list
                    // in that mode. The message spells out the chain.
                    Assert.True(provider.TryGetFunctions(switches[function], mode, out _), $"{action} {mode} → {function} → {switches[function]}");
                }
            }

            // An empty cell: Initialize comes with no hierarchy and goes to the Initialize step.
            var context = session.Resolve<IUserActionAnalyzer>().CreateUserActionContext(null, new UserActionData { UserAction = UserActionEnum.Initialize }, null, new AutocompleteContext(), false);
            Assert.True(provider.TryGetFunctions(UserActionEnum.Initialize, context.UserInputMode, out var initialize));
            Assert.Equal(new[] { UserInputFunctionEnum.Initialize }, initialize);
        }

        [Fact]
        public void EveryStepResolvesToItsProcessorAndTheFinalStepsEndWithFinalProcessing()
        {
            var provider = new Session().Resolve<DispatcherFunctionProvider>();
            var final = provider.GetFinalProcessingFunctions();

            // Every step that appears in any list, plus the final steps, each counted once, must
            // have a processor.
            foreach (var function in Lists(provider).SelectMany(l => l.Functions).Concat(final).Distinct())
            {
                Assert.True(provider.GetFunctionOrNull(function) != null, function.ToString());
            }
            Assert.Equal(UserInputFunctionEnum.FinalProcessing, final.Last());
            // None is the one step expected to have no processor.
            Assert.Null(provider.GetFunctionOrNull(UserInputFunctionEnum.None));
        }

        /// <summary>
        /// A lazy iterator that calls TryGetFunctions once for each action and mode pair. It reruns
        /// the whole walk each time it is enumerated.
        /// </summary>
        private static IEnumerable<(UserActionEnum Action, UserInputModeEnum Mode, UserInputFunctionEnum[] Functions)> Lists(DispatcherFunctionProvider provider)
        {
            foreach (UserActionEnum action in Enum.GetValues(typeof(UserActionEnum)))
            {
                foreach (UserInputModeEnum mode in Enum.GetValues(typeof(UserInputModeEnum)))
                {
                    if (provider.TryGetFunctions(action, mode, out var functions))
                    {
                        yield return (action, mode, functions);
                    }
                }
            }
        }
    }
}
