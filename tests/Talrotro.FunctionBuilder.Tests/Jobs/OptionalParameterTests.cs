/*
 * Checks adding optional parameters and overrides after a function's last argument, the overrides
 * and format panes of the fields list, and choosing a universe function for BQL's securities. Send
 * plays each action into a Session, and Deliver then feeds the list the results of any new search
 * it started, reading the list's private last search function by reflection. DeliverOverrides
 * likewise starts the overrides service request and invokes the private handler with its answer.
 * OpenPlaceholder gives the common start: an empty parameter in edit after the last one.
 */
using System;
using System.Linq;
using System.Reflection;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// Optional parameters and overrides from a parameter's menu, the fields list's overrides and
    /// formats, universe functions. Under Mono the dispatcher calls that carry arguments are not
    /// implemented, so the tests make the lists' deferred calls themselves (Deliver, DeliverOverrides)
    /// and enter at the actions that UserActionSender would queue.
    /// </summary>
    public class OptionalParameterTests
    {
        /// <summary>
        /// The field BEST_EPS has overrides such as BEST_FPERIOD_OVERRIDE, so both kinds of id can
        /// be offered.
        /// </summary>
        private const string Bdh = "=BDH(\"IBM US Equity\",\"BEST_EPS\",\"1/1/2020\",\"12/31/2020\")";
        /// <summary>
        /// Flags for reaching the private instance fields and methods read by reflection below.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Freight 1 lists optional parameters, where "Fi" selects Fill. Freight 2 lists overrides,
        /// where "BEST" selects BEST_FPERIOD_OVERRIDE. The id and the value end as one quoted
        /// id=value argument.
        /// </summary>
        [Theory]
        [InlineData(1, "Fi", "B", "\"Fill=B\")")]
        [InlineData(2, "BEST", "1FY", "\"BEST_FPERIOD_OVERRIDE=1FY\")")]
        public void AnOptionalParameterOrOverrideFromTheMenuEndsAsAPairInTheFormula(int freight, string typedId, string value, string pair)
        {
            var session = OpenPlaceholder(Bdh);
            Send(session, new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = freight });
            Send(session, UserActionEnum.TextChanged, typedId);
            // This Tab accepts the id picked from the list, and the next one accepts the typed
            // value.
            Send(session, UserActionEnum.Tab);
            Send(session, UserActionEnum.TextChanged, value);
            Send(session, UserActionEnum.Tab);

            // The builder rewrites the formula with ", " separators and appends the pair as a
            // fifth argument.
            Assert.Equal("=BDH(\"IBM US Equity\", \"BEST_EPS\", \"1/1/2020\", \"12/31/2020\", " + pair, session.Formula);
        }

        // 1, 2, 3: the menu's "Function Overrides", "Field Overrides", "See Both", or the parameter's
        // EditOptionalParameter, EditOverride and EditOptionalParameterOrOverride commands.
        [Theory]
        [InlineData(1, true, false)]
        [InlineData(2, false, true)]
        [InlineData(3, true, true)]
        public void TheMenuItemNamesTheListOfIds(int freight, bool offersOptionalParameters, bool offersOverrides)
        {
            var session = OpenPlaceholder(Bdh);
            Send(session, new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = freight });

            // Per stands for the optional parameters and BEST_FPERIOD_OVERRIDE for the overrides.
            // Each Keys call reads the current matches again.
            Assert.Equal(offersOptionalParameters, Keys(session).Contains("Per"));
            Assert.Equal(offersOverrides, Keys(session).Contains("BEST_FPERIOD_OVERRIDE"));
        }

        [Fact]
        public void AnOptionalIdAlreadyPresentIsNotOfferedAgain()
        {
            // Per is already set to W here, so the new parameter's list must leave Per out while
            // still offering others such as Days.
            var session = new Session("=BDH(\"IBM US Equity\",\"BEST_EPS\",\"1/1/2020\",\"12/31/2020\",\"Per\",\"W\")");
            Send(session, UserActionEnum.Click, null, session.Hierarchy.GetFirstFbFunctionToken().Parameters.Last());
            Send(session, UserActionEnum.CtrlRight);

            Assert.Contains("Days", Keys(session));
            Assert.DoesNotContain("Per", Keys(session));
        }

        [Theory]
        [InlineData("BEST_EPS", "BEST_FPERIOD_OVERRIDE EQY_FUND_CRNCY")]
        [InlineData("PX_LAST", "")]
        public void CtrlTabInTheFieldsListShowsTheOverridesOfTheChosenFieldOnly(string field, string overrides)
        {
            var session = new Session("=BQL(\"SPX Index\",\"BEST_EPS\")");
            // Clicking the existing field value and pressing CtrlRight opens a new field in edit.
            // Typing a field selects it, and CtrlTab turns the list to that field's overrides.
            Send(session, UserActionEnum.Click, null, session.Hierarchy.GetFirstFbFunctionToken().Parameters.Last().Values.First());
            Send(session, UserActionEnum.CtrlRight);
            Send(session, UserActionEnum.TextChanged, field);
            Send(session, UserActionEnum.CtrlTab);
            var fieldList = (AutocompleteFieldListViewModel)Display(session);
            // The overrides come from an asynchronous service whose answer would be queued on the
            // dispatcher, so they are fetched here.
            DeliverOverrides(session, fieldList.OverridesListVm);

            Assert.True(fieldList.IsOverridesListVisible);
            Assert.False(fieldList.IsAutocompleteListVisible);
            Assert.Equal(field, fieldList.OverridesListVm.FieldIdSelectedInList);
            // PX_LAST has no overrides, so the joined keys are empty.
            Assert.Equal(overrides, string.Join(" ", fieldList.OverridesListVm.Overrides.Select(o => o.Key)));
        }

        [Fact]
        public void AFormatStringIsFoundInTheFormatCatalogueAndAPickedEntryIsTheFormatOnSelect()
        {
            var session = new Session("=BQL(\"SPX Index\",\"BEST_EPS\")");
            Send(session, UserActionEnum.Click, null, session.Hierarchy.GetFirstFbFunctionToken().Parameters.Last().Values.First());
            var format = ((AutocompleteFieldListViewModel)Display(session)).AutocompleteFieldFormatVm;

            // Setting the format text looks it up in the catalogue and selects the group and entry
            // that hold it.
            format.FormatString = "#,##0.00";
            Assert.Equal("Number", format.SelectedFormatSpecGroup.Name);
            Assert.Equal("Two decimals with thousands separator", format.SelectedFormatSpecEntry.Name);

            // Picking the first Currency entry replaces the format, and the action on select
            // carries that entry's format string.
            format.SelectedFormatSpecEntry = format.FormatSpec.Groups.Single(g => g.Name == "Currency").Entries.First();
            Assert.Equal("$#,##0.00", format.GetActionOnSelect(new AutocompleteViewModelAction(), null).FormatString);
        }

        [Fact]
        public void AUniverseFunctionChosenForTheSecuritiesSetsTheValuesFunction()
        {
            var session = new Session();
            session.Act(UserActionEnum.TextChanged, "BQL");
            session.Act(UserActionEnum.Tab);
            Send(session, UserActionEnum.TextChanged, "SPX");
            var list = (AutocompleteListViewModel)Display(session);
            // Typing a security shows the universe functions alongside the matches.
            Assert.True(list.ShouldShowUniverseFunctions);

            // What IsMembersFunctionChecked sends: the function and the highlighted key.
            Send(session, new UserActionData { UserAction = UserActionEnum.SelectUniverseFunction, Text = list.SelectedMatch.Key, UniverseFunction = FbUniverseFunctionEnum.Members });

            // Members is kept on the security's single value, which then takes no more values. The
            // formula shows the key and an empty second argument.
            var security = session.Hierarchy.GetFirstFbFunctionToken().Parameters.First();
            Assert.Equal(FbUniverseFunctionEnum.Members, security.Values.Single().UniverseFunction);
            Assert.False(security.IsSupportsMultiValue);
            Assert.Equal("=BQL(\"SPX Index\", \"\")", session.Formula);
        }

        /// <summary>The builder on the formula, with the empty parameter after the last one in edit.</summary>
        private static Session OpenPlaceholder(string formula)
        {
            var session = new Session(formula);
            // Both steps go through Send, so any search the list starts is delivered before the
            // next one.
            Send(session, UserActionEnum.Click, null, session.Hierarchy.GetFirstFbFunctionToken().Parameters.Last());
            Send(session, UserActionEnum.CtrlRight);
            return session;
        }

        private static void Send(Session session, UserActionEnum action, string text = null, IFbToken originatingToken = null)
        {
            // Packs the action and its text. Freight and the other data stay at their defaults.
            Send(session, new UserActionData { UserAction = action, Text = text }, originatingToken);
        }

        /// <summary>Session.Act, then the list's results.</summary>
        private static void Send(Session session, UserActionData data, IFbToken originatingToken = null)
        {
            session.Act(data, originatingToken);
            // Deliver does nothing when the action started no new search, so it can follow every
            // action.
            Deliver(session);
        }

        /// <summary>
        /// Casts to the controller to reach the display currently shown.
        /// </summary>
        private static IAutocompleteViewModel Display(Session session) => ((AutocompleteControllerViewModel)session.Resolve<IAutocomplete>()).AutocompleteDisplay;

        /// <summary>
        /// Keys of the current matches that are key and description pairs. Other kinds of match are
        /// skipped.
        /// </summary>
        private static string[] Keys(Session session) => session.Resolve<IAutocomplete>().GetCurrentMatches().OfType<KeyDescriptionTupleViewModel>().Select(m => m.Key).ToArray();

        /// <summary>What AwaitAsyncUpdate hands the dispatcher: a new search's results to ProcessUpdate.</summary>
        private static void Deliver(Session session)
        {
            // The list is either the display itself or the list inside a field list. Any other
            // display gives null, and nothing is delivered.
            var list = Display(session) as AutocompleteListViewModel ?? (Display(session) as AutocompleteFieldListViewModel)?.AutocompleteListVm;
            // _lastSearchFunc holds the search the list started last. It is read by reflection
            // because the field is private.
            var search = list == null ? null : (Func<IAsyncResult>)typeof(AutocompleteListViewModel).GetField("_lastSearchFunc", Private).GetValue(list);
            // A search already delivered is skipped, so an action that starts no new search does
            // not feed the same results twice.
            if (search != null && search != _delivered)
            {
                _delivered = search;
                var helper = session.Resolve<IModelMetadataHelper>();
                // Calling the function starts the search, and EndGetDisplayValues takes its result
                // for ProcessUpdate.
                list.ProcessUpdate(helper.EndGetDisplayValues(search()));
            }
        }

        /// <summary>
        /// Static, so it is shared by every test of the class. A search counts as delivered only if
        /// it is the very same delegate instance.
        /// </summary>
        private static Func<IAsyncResult> _delivered;

        /// <summary>What RequestOverridesFromService queues on the dispatcher: GetFieldOverrides with the service's answer.</summary>
        private static void DeliverOverrides(Session session, AutocompleteOverrideListViewModel overrides)
        {
            var type = typeof(AutocompleteOverrideListViewModel);
            // The overrides list keeps its function data in a private field, and the function's
            // metadata names the async service to resolve.
            var functionData = (IFunctionData)type.GetField("_functionData", Private).GetValue(overrides);
            // The service is resolved from the Unity container by that name.
            var service = session.Container.Resolve<IStandardSetProviderAsyncService>(functionData.FunctionMetadata.GetAsyncOverridesServiceProviderName());
            // The request asks for the overrides of the field chosen in the list, at the
            // parameter's value index.
            var result = service.BeginGetValuesOfSet(functionData, Tuple.Create(overrides.ParameterValueIndex, overrides.FieldIdSelectedInList));
            // The private GetFieldOverrides receives the pending result, the service, the list's
            // existing override values and the function data, as the queued call would.
            type.GetMethod("GetFieldOverrides", Private).Invoke(overrides, new[] { result, service, type.GetField("_existingOverrideValues", Private).GetValue(overrides), functionData });
        }
    }
}
