/*
 * Splash screen view model holding which splash it shows, with a command that asks listeners
 * through the event aggregator to hide it.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Splashes
{
  using Talrotro.FunctionBuilder.UI.Enumerations;
  using Talrotro.FunctionBuilder.UI.Events;
  using Microsoft.Practices.Prism.Commands;
  using Microsoft.Practices.Prism.Events;
  using Unity;

  public class SplashViewModel : BaseViewModel
  {
    public SplashViewModel()
    {
      // Publishes the current splash with false, meaning hide, except for NonModalSplash, where
      // the command does nothing. EventAggregator must be injected before the command runs.
      HideSplashCommand = new DelegateCommand(() =>
      {
        if (Splash != SplashEnum.NonModalSplash)
        {
          EventAggregator.GetEvent<EnumeratedSplashEvent>().Publish(new EnumeratedSplashEventData(Splash, false));
        }
      });
    }

    private DelegateCommand hideSplashCommand;
    public DelegateCommand HideSplashCommand
    {
      get { return hideSplashCommand; }
      set
      {
        if (hideSplashCommand == value)
        {
          return;
        }

        hideSplashCommand = value;
        OnPropertyChanged(nameof(HideSplashCommand));
      }
    }

    [Dependency]
    public IEventAggregator EventAggregator { get; set; }

    private SplashEnum _splash;
    public SplashEnum Splash
    {
      get { return _splash; }
      set
      {
        if (_splash == value)
        {
          return;
        }

        _splash = value;
        OnPropertyChanged(nameof(Splash));
      }
    }
  }
}
