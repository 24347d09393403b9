/*
 * Presents one FAQ question and answer, and turns the answer's markup into WPF inlines the first
 * time the entry is expanded. The parser and renderer are created lazily from the injected Unity
 * container, so the constructor can run before property injection sets Container. Rendering wires
 * a LaunchFb tag to an action with four steps: it parses the tag content as an expression, hides
 * the help overlay, starts the function builder with that expression and sends an exec metering
 * tail. SetFaqEntry must be called before Question, Answer or FaqEntryId are read, because they
 * dereference the wrapped entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Markout.Common.DataModel.Attribute;
using Markout.Input.Interfaces;
using Markout.Input.Parser;
using Markout.Output.Inlines;
using Microsoft.Practices.Prism.Events;
using Unity;
using IUnityContainer = Unity.IUnityContainer;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Overlay
{
    /// <summary>
    /// The view-model for each FAQ entry that has a question/answer pair.
    /// </summary>
    public class FaqEntryViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards the one-time markup processing in IsExpanded.
        /// </summary>
        private readonly object _syncObject = new object();
        private readonly Lazy<MarkoutParser> _markoutParser;
        private readonly Lazy<MarkoutRenderer> _markoutRenderer;
        private FaqEntry _faqEntry;
        /// <summary>
        /// Set once the markup has been processed, whether or not processing succeeded, because
        /// ProcessMarkup catches its own errors.
        /// </summary>
        private bool _haveProcessedMarkup;
        private bool _isExpanded;
        private IUnityContainer _container;
        private IFbLogger _logger;
        private IEventAggregator _eventAggregator;
        private IExpressionParser _expressionParser;
        private ObservableCollection<Inline> _markupInlines;

        #region Constructors

        public FaqEntryViewModel()
        {
            MarkupInlines = new ObservableCollection<Inline>();
            _markoutParser = new Lazy<MarkoutParser>(() =>
            {
                // Resolved by name; FaqViewModel.LoadFaqMacros resolves the same name and assigns
                // its Macros.
                var markoutParser = Container.Resolve<MarkoutParser>("FaqMarkoutParser");
                // Maps the CommodityTicker tag to a resolver taken from the container, so that tag
                // in an answer is handed to that resolver during parsing.
                markoutParser.ExternalTagResolvers = new Dictionary<string, IExternalTagResolver>
                {
                    { "CommodityTicker", Container.Resolve<IExternalTagResolver>("CommodityTickerMarkoutTagResolver") }
                };
                return markoutParser;
            });
            _markoutRenderer = new Lazy<MarkoutRenderer>(() =>
            {
                return Container.Resolve<MarkoutRenderer>();
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by Unity property injection after construction; the lazy factories read it only on
        /// first use.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                if (_container == value)
                {
                    return;
                }
                _container = value;

                OnPropertyChanged("Container");
            }
        }

        [Dependency]
        public IFbLogger Logger
        {
            get { return _logger; }
            set
            {
                if (_logger == value)
                {
                    return;
                }
                _logger = value;

                OnPropertyChanged("Logger");
            }
        }

        [Dependency]
        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
            set
            {
                if (_eventAggregator == value)
                {
                    return;
                }
                _eventAggregator = value;

                OnPropertyChanged("EventAggregator");
            }
        }

        [Dependency]
        public IExpressionParser ExpressionParser
        {
            get { return _expressionParser; }
            set
            {
                if (_expressionParser == value)
                {
                    return;
                }
                _expressionParser = value;

                OnPropertyChanged("ExpressionParser");
            }
        }

        public Guid FaqEntryId
        {
            get
            {
                return _faqEntry.FaqEntryId;
            }
            set
            {
                if (FaqEntryId == value)
                {
                    return;
                }
                OnPropertyChanged("FaqEntryId");
            }
        }

        public string Question
        {
            get
            {
                // Trim removes surrounding whitespace from the stored question, and a null
                // question would throw here.
                return _faqEntry.Question.Trim();
            }
            set
            {
                if (string.Equals(Question, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanged("Question");
            }
        }

        public string Answer
        {
            get
            {
                return _faqEntry.Answer.Trim();
            }
            set
            {
                if (string.Equals(Answer, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanged("Answer");
            }
        }

        public ObservableCollection<Inline> MarkupInlines
        {
            get
            {
                return _markupInlines;
            }
            set
            {
                if (_markupInlines == value)
                {
                    return;
                }
                _markupInlines = value;

                OnPropertyChanged("MarkupInlines");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;

                OnPropertyChanged("IsExpanded");

                // Markup is parsed only on the first expansion, so an entry that is never opened
                // is never parsed. The check is repeated inside the lock so two concurrent
                // expansions cannot both process it.
                if (_isExpanded && !_haveProcessedMarkup)
                {
                    lock (_syncObject)
                    {
                        if (!_haveProcessedMarkup)
                        {
                            ProcessMarkup();

                            _haveProcessedMarkup = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        public void SetFaqEntry(FaqEntry faqEntry)
        {
            _faqEntry = faqEntry;

            NotifyFor("Question", "Answer", "IsExpanded");
        }

        #endregion

        #region Private Methods

        private void ProcessMarkup()
        {
            try
            {
                // Parsing and rendering run against the trimmed Answer, and this first use is what
                // builds the parser and renderer.
                var result = _markoutParser.Value.Parse(Answer);
                // The dictionary maps tag names to actions for the renderer; here only LaunchFb is
                // mapped, and its action receives the anchor and the tag's content.
                var inlines = _markoutRenderer.Value.Render(result, new Dictionary<string, Action<TextAttributeAnchor, string>>
                {
                    {
                        "LaunchFb",
                        (anchor, content) =>
                        {
                            try
                            {
                                // The expression is always parsed for the Excel desktop add-in
                                // host.
                                var hostingApp = HostingAppEnum.ExcelDesktopAddIn;
                                var expression = ExpressionParser.Parse(content, hostingApp);
                                // The overlay is hidden before the builder is initialized with the
                                // parsed expression; if parsing throws, neither event is published
                                // and only the error is logged.
                                EventAggregator.GetEvent<ShowHelpOverlayEvent>().Publish(false);
                                EventAggregator.GetEvent<InitializeFunctionBuilderEvent>().Publish(expression);
                                FaqTailingUtils.SendMeteringTail(FaqEntryId, "exec");
                            }
                            catch(Exception ex)
                            {
                                Logger.GetLogger(this).ErrorException("Error in ProcessMarkup.LaunchFb", ex);
                            }
                        }
                    }
                });
                // Cleared only after a successful render, so a failure earlier leaves the previous
                // inlines in place.
                MarkupInlines.Clear();
                inlines.ToList().ForEach(inline =>
                {
                    MarkupInlines.Add(inline);
                });
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so expanding never throws here; the caller
                // still marks the markup as processed, so it is not retried.
                Logger.GetLogger(this).ErrorException("Error in ProcessMarkup", ex);
            }
        }

        #endregion
    }
}
