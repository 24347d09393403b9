/*
 * Loads the FAQ through a FaqViewModel resolved from a Unity container that holds a logger, an
 * event aggregator and a named Markout parser, then checks the FAQ's groups, entries and ids. It
 * parses every answer with the FAQ macro definitions and checks that no run keeps a brace and that
 * exactly one run links to LaunchFb with a BDP formula as its text.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Markout.Common.DataModel.Attribute;
using Markout.Input.Parser;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.ViewModel.Overlay;
using Unity;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.UI
{
    public class ContentTests
    {
        private static IUnityContainer NewContainer()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IFbLogger>(new FbLogger());
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // Registered as a singleton under this name, so the later resolve by that name returns
            // the one instance whose Macros the test sets.
            container.RegisterSingleton<MarkoutParser>("FaqMarkoutParser");
            return container;
        }

        /// <summary>
        /// The FAQ's entry view models hold WPF inlines, which Mono cannot load, so the FAQ is read
        /// here as FaqViewModel reads it, and its answers parsed as the entries parse them.
        /// </summary>
        [Fact]
        public void FaqLoadsAndItsExampleLinkCarriesAFormulaToLaunch()
        {
            var container = NewContainer();
            var faqViewModel = container.Resolve<FaqViewModel>();
            faqViewModel.Load();
            // _faq is private, so reflection reads it; renaming that field breaks this test.
            var faq = (Faq)typeof(FaqViewModel).GetField("_faq", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(faqViewModel);

            Assert.NotNull(faq);
            Assert.True(faq.FaqGroups.Count > 1);
            var entries = faq.FaqGroups.SelectMany(g => g.FaqEntries).ToList();
            Assert.All(entries, e => Assert.False(string.IsNullOrWhiteSpace(e.Question) || string.IsNullOrWhiteSpace(e.Answer)));
            // The count of distinct ids equals the entry count, so no two entries share an id.
            Assert.Equal(entries.Count, entries.Select(e => e.FaqEntryId).Distinct().Count());

            var parser = container.Resolve<MarkoutParser>("FaqMarkoutParser");
            // The macro definitions are an embedded resource of the UI assembly, found by their
            // full resource name.
            using (var reader = new StreamReader(typeof(FaqViewModel).Assembly.GetManifestResourceStream("Talrotro.FunctionBuilder.UI.Content.FaqMarkoutMacroDefinitions.txt")))
            {
                parser.Macros = new MacroDefinitionParser().ParseMacroDefinitionsFromText(reader.ReadToEnd());
            }
            var runs = entries.SelectMany(e => parser.Parse(e.Answer.Trim())).ToList();
            Assert.DoesNotContain(runs, r => r.Text.Contains("{"));
            var launch = runs.Where(r => r.Attributes.OfType<TextAttributeAnchor>().Any(a => a.Parameter == "LaunchFb")).ToList();
            Assert.Single(launch);
            Assert.StartsWith("=BDP(", launch[0].Text);
        }
    }
}
