/*
 * Tests help requests, the FAQ example, the preferences overlay and the splash by driving a
 * Session and inspecting what comes back. Help requests are read from the ShowHelp view model
 * action in the context that Session.Act returns. Links, overlay closes and splash requests are
 * caught by subscribing to the session's event aggregator before the command runs. The preferences
 * test points XDG_CONFIG_HOME at a new temporary folder, so a fresh PreferencesService reads what
 * was written to disk. It puts the old value back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Overlay;
using Talrotro.FunctionBuilder.UI.ViewModel.Splashes;
using Xunit;
using HelpProcessor = Talrotro.FunctionBuilder.UI.UserInput.Processor.ShowHelp;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    /// <summary>
    /// Help, the help and FAQ overlays, preferences and the splash. The main view model, which shows
    /// the overlays, sends the terminal its help command and picks the offline overlay, can't load
    /// under Mono; nor can UserActionSender's dispatcher call, so the tests start where the
    /// commands' user actions and events arrive.
    /// </summary>
    public class OverlayTests
    {
        /// <summary>
        /// A two-argument BDP formula. SessionOnBdp parses it.
        /// </summary>
        private const string Bdp = "=BDP(\"IBM US Equity\",\"PX_LAST\")";

        /// <summary>
        /// Parses Bdp, then selects and edits the function id token. This is the state the Session
        /// constructor sets up for an empty builder, so help actions apply to the function name.
        /// </summary>
        private static Session SessionOnBdp()
        {
            var session = new Session(Bdp);
            var functionIdToken = session.Hierarchy.GetFirstFbFunctionToken().FunctionIdToken;
            session.Hierarchy.Select(functionIdToken);
            functionIdToken.IsEdit = true;
            return session;
        }

        /// <summary>
        /// Single throws if the context holds no ShowHelp action or more than one, so every call
        /// also checks that exactly one help request was made.
        /// </summary>
        private static string HelpAsked(IUserActionContext context) =>
            context.ViewModelActions.Single(a => a.Action == ViewModelActionEnum.ShowHelp).Text;

        [Fact]
        public void FunctionHelpAsksTheTerminalForTheFunctionsPageAndPlainHelpForTheBuildersPage()
        {
            var session = SessionOnBdp();

            // With the function id in edit, ShowFunctionHelp sends the function id itself. Plain
            // ShowHelp sends the builder's own help id constant.
            Assert.Equal("BDP", HelpAsked(session.Act(UserActionEnum.ShowFunctionHelp)));
            Assert.Equal(HelpProcessor.SHOW_FUNCTION_BUILDER_HELP_BBHELPID, HelpAsked(session.Act(UserActionEnum.ShowHelp)));
        }

        /// <summary>The hint's help button sends the function's help ids by flavour.</summary>
        [Fact]
        public void HelpOnAFlavourOfAFunctionAsksForThatFlavoursPage()
        {
            // The expected help id below depends on this fifth, override argument, so the
            // formula's arguments decide which of the function's help ids is sent.
            var session = new Session("=BDH(\"IBM US Equity\",\"PX_LAST\",\"1/1/2020\",\"12/31/2020\",\"IntrRw=True\")");
            session.On(session.Hierarchy.GetFirstFbFunctionToken().FunctionIdToken, UserActionEnum.Click);
            // The metadata lookup's result is not checked. BDH must exist in the metadata, or bdh
            // stays null.
            session.Resolve<IModelMetadataHelper>().Metadata.TryGetFunctionMetadata("BDH", out var bdh, false);

            // The function's whole set of help ids goes as the Freight, and a single id comes back
            // as the help text.
            Assert.Equal("BDH_INTRADAY_TICKS", HelpAsked(session.Act(new UserActionData { UserAction = UserActionEnum.ShowHelp, Freight = bdh.BbHelpIds })));
        }

        [Fact]
        public void ItemHelpOpensALinkOrAsksTheTerminalForTheItemsId()
        {
            var session = SessionOnBdp();
            var aggregator = session.Resolve<IEventAggregator>();
            var started = new List<string>();
            // started records the payload of every StartProcessEvent, which is what the item's
            // help command publishes for a link.
            aggregator.GetEvent<StartProcessEvent>().Subscribe(started.Add);

            // The help id carries a trailing space, and the expected payload has none, so the
            // command trims it before starting the link.
            new KeyDescriptionTupleViewModel(new KeyDescriptionTuple { Key = "PX_LAST", BbHelpId = "https://example.com/px_last " }) { EventAggregator = aggregator }
                .HelpCommand.Execute();

            Assert.Equal(new[] { "https://example.com/px_last" }, started);
            // An id that is not a link passes through ShowHelp unchanged as the help text.
            Assert.Equal("FLDS PX_LAST", HelpAsked(session.Act(new UserActionData { UserAction = UserActionEnum.ShowHelp, Freight = "FLDS PX_LAST" })));
        }

        [Fact]
        public void TheFaqExampleLoadsIntoTheBuilderAsItsLinkParsesIt()
        {
            string answers;
            // The FAQ answers are an embedded resource, read whole into one string.
            using (var reader = new StreamReader(typeof(FaqViewModel).Assembly.GetManifestResourceStream("Talrotro.FunctionBuilder.UI.Content.Faq.xml")))
            {
                answers = reader.ReadToEnd();
            }
            // The lazy group takes the text between the first {launch} and {/launch} markers.
            // HtmlDecode turns the XML entities back into characters such as quotes.
            var example = System.Net.WebUtility.HtmlDecode(Regex.Match(answers, "{launch}(.*?){/launch}").Groups[1].Value);
            // The session is used only for its container. Its own hierarchy plays no part here.
            var session = new Session();

            // FaqEntryViewModel's LaunchFb link parses for the desktop add-in and hands the result to Initialize.
            var hierarchy = session.Resolve<IExpressionParser>().Parse(example, HostingAppEnum.ExcelDesktopAddIn);

            var function = hierarchy.GetFirstFbFunctionToken();
            Assert.Equal("BDP", function.FunctionId);
            Assert.Equal(2, function.Parameters.Count());
            // The formatter writes ", " between arguments, so the spaces are removed before
            // comparing with the example, which uses bare commas. This makes the check a
            // parse-and-format round trip.
            Assert.Equal(example, session.Resolve<IExpressionFormatter>().FormatAsExcelExpression(hierarchy).Replace(", ", ","));
        }

        [Fact]
        public void PreferencesOkWritesTheChoicesCancelDropsThemAndBothClose()
        {
            // Under Mono the application-data folder follows XDG_CONFIG_HOME.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The old value is kept so finally can restore it. Restoring null removes the variable
            // again.
            var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                var session = new Session();
                // closed counts RemoveSubstituteUiEvent publications, one for each time the
                // overlay closes.
                var closed = 0;
                session.Resolve<IEventAggregator>().GetEvent<RemoveSubstituteUiEvent>().Subscribe(o => closed++);
                var preferences = session.Resolve<UserPreferencesViewModel>();
                // Defaults on a fresh folder: the splash is shown and the first save format is
                // selected.
                Assert.True(preferences.ShowSplash && preferences.IsSelected1);

                preferences.ShowSplash = false;
                preferences.IsSelected1 = false;
                preferences.IsSelected3 = true;
                preferences.CancelCommand.Execute();
                // After Cancel the overlay has closed once. A new service reading the disk still
                // sees ShowSplash true, and the container's service still has SaveFormat 1, so
                // nothing was written or applied.
                Assert.Equal((1, true, 1), (closed, new PreferencesService().Preferences.ShowSplash, session.Resolve<IPreferencesService>().Preferences.SaveFormat));

                preferences.OkCommand.Execute();
                var written = new PreferencesService().Preferences;
                // After OK, a fresh read from disk gives ShowSplash false and SaveFormat 3, from
                // selecting the third option.
                Assert.Equal((2, false, 3), (closed, written.ShowSplash, written.SaveFormat));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                // The folder exists only if something was written, so it is checked before the
                // recursive delete.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// A hide command on the Startup splash publishes one hide request for it. On
        /// NonModalSplash it publishes none.
        /// </summary>
        [Theory]
        [InlineData(SplashEnum.Startup, 1)]
        [InlineData(SplashEnum.NonModalSplash, 0)]
        public void AClickHidesTheStartupSplashButNotTheNonModalOne(SplashEnum splash, int hides)
        {
            var session = new Session();
            var requests = new List<EnumeratedSplashEventData>();
            session.Resolve<IEventAggregator>().GetEvent<EnumeratedSplashEvent>().Subscribe(requests.Add);
            var splashViewModel = session.Resolve<SplashViewModel>();
            splashViewModel.Splash = splash;

            splashViewModel.HideSplashCommand.Execute();

            // Only requests that hide this same splash are counted. A show request or one for
            // another splash does not count.
            Assert.Equal(hides, requests.Count(r => r.Splash == splash && !r.DoShow));
        }
    }
}
