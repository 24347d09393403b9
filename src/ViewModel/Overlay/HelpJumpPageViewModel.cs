/*
 * Backs the help jump page, whose three commands only publish Prism events through the injected
 * event aggregator. One shows a help topic by id, one opens the FAQ and one closes the help
 * overlay. The commands are built in the constructor but read EventAggregator only when executed.
 * Unity's property injection after construction is therefore in time, but executing a command
 * before injection throws.
 */
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Overlay
{
    /// <summary>
    /// The view-model for the light-box.
    /// </summary>
    public class HelpJumpPageViewModel : BaseViewModel, IAlternativeTitleProvider
    {
        private DelegateCommand<string> _showHelpByIdCommand;
        private DelegateCommand _showFaqCommand;
        private DelegateCommand _closeCommand;
        private IEventAggregator _eventAggregator;

        #region Constructors

        public HelpJumpPageViewModel()
        {
            // The command parameter string is forwarded unchanged as the help id, so a null
            // parameter is published as null.
            ShowHelpByIdCommand = new DelegateCommand<string>(id =>
            {
                EventAggregator.GetEvent<ShowHelpDirectEvent>().Publish(id);
            });
            ShowFaqCommand = new DelegateCommand(() =>
            {
                // Publishes true on ShowFaqEvent, unlike the false that CloseCommand sends on
                // ShowHelpOverlayEvent.
                EventAggregator.GetEvent<ShowFaqEvent>().Publish(true);
            });
            CloseCommand = new DelegateCommand(() =>
            {
                // Sends the same message as FaqViewModel's CloseCommand.
                EventAggregator.GetEvent<ShowHelpOverlayEvent>().Publish(false);
            });
        }

        #endregion

        #region Properties

        public DelegateCommand<string> ShowHelpByIdCommand
        {
            get { return _showHelpByIdCommand; }
            set
            {
                if (_showHelpByIdCommand == value)
                {
                    return;
                }
                _showHelpByIdCommand = value;

                OnPropertyChanged("ShowHelpByIdCommand");
            }
        }

        public DelegateCommand ShowFaqCommand
        {
            get { return _showFaqCommand; }
            set
            {
                if (_showFaqCommand == value)
                {
                    return;
                }
                _showFaqCommand = value;

                OnPropertyChanged("ShowFaqCommand");
            }
        }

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

        /// <summary>
        /// Set by Unity property injection after the constructor has run.
        /// </summary>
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

        #endregion

        #region Public Methods

        public string GetTitle()
        {
            // Title supplied through IAlternativeTitleProvider, just as FaqViewModel supplies FAQ.
            return "Help";
        }

        #endregion
    }
}
