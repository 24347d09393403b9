/*
 * Drives the FAQ overlay by loading FAQ groups from an XML resource embedded in the assembly and
 * building a FaqGroupViewModel for each group. It also installs markup macros into the named
 * parser. Load wraps LoadPrivate and logs any failure, and a lock plus the volatile _faq field
 * make loading happen once. Through the expand and contract commands, at most one group is open,
 * and within that group at most one entry. The commands read EventAggregator only when they run,
 * so they can be built in the constructor before Unity injects it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Markout.Input.Interfaces;
using Markout.Input.Parser;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Overlay
{
    /// <summary>
    /// The view-model for the light-box.
    /// </summary>
    public class FaqViewModel : BaseViewModel, IAlternativeTitleProvider
    {
        private readonly object _syncObject = new object();
        /// <summary>
        /// Marked volatile so the unlocked first check in LoadPrivate sees a Faq written by another
        /// thread under the lock.
        /// </summary>
        private volatile Faq _faq;
        private DelegateCommand _closeCommand;
        private DelegateCommand<FaqGroupViewModel> _expandContractFaqGroupCommand;
        private DelegateCommand<FaqEntryViewModel> _expandContractFaqEntryCommand;
        private IUnityContainer _container;
        private IFbLogger _logger;
        private IEventAggregator _eventAggregator;
        private ObservableCollection<FaqGroupViewModel> _faqGroups;

        #region Constructors

        public FaqViewModel()
        {
            FaqGroups = new ObservableCollection<FaqGroupViewModel>();
            CloseCommand = new DelegateCommand(() =>
            {
                // Publishes false on ShowHelpOverlayEvent, the same message that
                // FaqEntryViewModel's LaunchFb action and HelpJumpPageViewModel's CloseCommand
                // send.
                EventAggregator.GetEvent<ShowHelpOverlayEvent>().Publish(false);
            });
            ExpandContractFaqGroupCommand = new DelegateCommand<FaqGroupViewModel>(ExpandContractFaqGroup);
            ExpandContractFaqEntryCommand = new DelegateCommand<FaqEntryViewModel>(ExpandContractFaqEntry);
        }

        #endregion

        #region Properties

        public DelegateCommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (_closeCommand == value)
                {
                    return;
                }
                _closeCommand = value;

                OnPropertyChanged("CloseCommand");
            }
        }
        
        public DelegateCommand<FaqGroupViewModel> ExpandContractFaqGroupCommand
        {
            get { return _expandContractFaqGroupCommand; }
            set
            {
                if (_expandContractFaqGroupCommand == value)
                {
                    return;
                }
                _expandContractFaqGroupCommand = value;

                OnPropertyChanged("ExpandContractFaqGroupCommand");
            }
        }

        public DelegateCommand<FaqEntryViewModel> ExpandContractFaqEntryCommand
        {
            get { return _expandContractFaqEntryCommand; }
            set
            {
                if (_expandContractFaqEntryCommand == value)
                {
                    return;
                }
                _expandContractFaqEntryCommand = value;

                OnPropertyChanged("ExpandContractFaqEntryCommand");
            }
        }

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

        public ObservableCollection<FaqGroupViewModel> FaqGroups
        {
            get
            {
                return _faqGroups;
            }
            set
            {
                if (_faqGroups == value)
                {
                    return;
                }
                _faqGroups = value;

                OnPropertyChanged("FaqGroups");
            }
        }

        #endregion
        
        #region Public Methods

        public void Load()
        {
            try
            {
                LoadPrivate();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, which leaves FaqGroups as it was at the point
                // of failure.
                Logger.GetLogger(this).ErrorException("Error in Load", ex);
            }
        }

        public string GetTitle()
        {
            // Title supplied through IAlternativeTitleProvider.
            return "FAQ";
        }

        public void ExpandContractFaqEntry(FaqEntryViewModel faqEntryViewModel)
        {
            var wasExpanded = faqEntryViewModel.IsExpanded;
            // Finds the group that owns the entry by reference; the result is null if no group
            // contains it.
            var currentlyExpandedFaqGroupVM = FaqGroups.FirstOrDefault(fgvm => fgvm.FaqEntries.Any(fevm => fevm == faqEntryViewModel));
            // Only a closed entry in an expanded group is opened. For example, if group G is
            // expanded with A open and B closed, activating B closes A and B, opens B, publishes
            // FaqEntryExpandedEvent and sends a view tail. Activating B again takes the else
            // branch and closes it.
            if (!wasExpanded && currentlyExpandedFaqGroupVM != null && currentlyExpandedFaqGroupVM.IsExpanded)
            {
                // Closing every sibling first keeps one open entry per group, and setting
                // IsExpanded true on the target makes it render its markup on first opening.
                currentlyExpandedFaqGroupVM.FaqEntries.ForEach(fevm => fevm.IsExpanded = false);
                faqEntryViewModel.IsExpanded = true;
                EventAggregator.GetEvent<FaqEntryExpandedEvent>().Publish(faqEntryViewModel);

                FaqTailingUtils.SendMeteringTail(faqEntryViewModel.FaqEntryId, "view");
            }
            else
            {
                // Reached for an entry that is already open, or one whose group is collapsed or
                // missing; in each case the entry ends closed.
                faqEntryViewModel.IsExpanded = false;
            }
        }

        public void ExpandContractFaqGroup(FaqGroupViewModel faqGroupViewModel)
        {
            // Opening a group first closes every group, so at most one stays open, and activating
            // an open group just closes it. Entries inside a closed group keep their own
            // IsExpanded values.
            if (!faqGroupViewModel.IsExpanded)
            {
                FaqGroups.ForEach(fgvm =>
                {
                    fgvm.IsExpanded = false;
                });
                faqGroupViewModel.IsExpanded = true;
            }
            else
            {
                faqGroupViewModel.IsExpanded = false;
            }
        }
        
        #endregion

        #region Private Methods

        public void LoadPrivate()
        {
            // Double-checked: the unlocked test skips the lock once loading has succeeded, and the
            // locked test stops a second thread from loading again.
            if (_faq == null)
            {
                lock (_syncObject)
                {
                    if (_faq == null)
                    {
                        // GetManifestResourceStream returns null for an unknown name, and the else
                        // branch logs that case.
                        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Talrotro.FunctionBuilder.UI.Content.Faq.xml");
                        if (stream != null)
                        {
                            var xmlSerializer = new XmlSerializer(typeof(Faq));
                            using (var reader = new StreamReader(stream))
                            {
                                var xmlReader = new XmlTextReader(reader);
                                // A null XmlResolver stops the reader from fetching external DTDs
                                // or entities that the XML refers to.
                                xmlReader.XmlResolver = null;
                                _faq = xmlSerializer.Deserialize(xmlReader) as Faq;
                            }
                        }
                        else
                        {
                            var message = string.Format("Can't find resource with path '{0}'", "Talrotro.FunctionBuilder.UI.Content.Faq.xml");
                            Logger.GetLogger(this).Error(message);
                        }
                    }
                    // Groups are rebuilt only when deserialization produced a Faq; when the
                    // resource is missing, _faq stays null and the next Load tries again.
                    if (_faq != null)
                    {
                        FaqGroups.Clear();
                        _faq.FaqGroups.ForEach(fg =>
                        {
                            var faqGroupVM =  Container.Resolve<FaqGroupViewModel>();
                            faqGroupVM.SetFaqGroup(fg);
                            FaqGroups.Add(faqGroupVM);
                        });
                    }
                    // Runs on every call that found _faq null, including failed attempts, and not
                    // on calls after a successful load.
                    LoadFaqMacros();
                }
            }
        }

        private void LoadFaqMacros()
        {
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Talrotro.FunctionBuilder.UI.Content.FaqMarkoutMacroDefinitions.txt");
            if (stream != null)
            {
                using (TextReader textReader = new StreamReader(stream))
                {
                    var markoutMacroDefinitionText = textReader.ReadToEnd();

                    var macroDefinitionParser = new MacroDefinitionParser();
                    var macros = macroDefinitionParser.ParseMacroDefinitionsFromText(markoutMacroDefinitionText);

                    // Resolves the same named parser that FaqEntryViewModel resolves; whether both
                    // calls get the same instance depends on the container's registration.
                    var markoutParser = Container.Resolve<MarkoutParser>("FaqMarkoutParser");
                    markoutParser.Macros = macros;
                }
            }
            else
            {
                // A missing macro resource is logged, and the parser's Macros are left unset.
                var message = string.Format("Can't find resource with path '{0}'", "Talrotro.FunctionBuilder.UI.Content.FaqMarkoutMacroDefinitions.txt");
                Logger.GetLogger(this).Error(message);
            }
        }
        
        #endregion
    }
}
