/*
 * Drives the prompt panel shown while editing a function expression. Update reads the selected
 * token and the function metadata from the editing context, asks that metadata for prompt text
 * runs, and makes the panel visible only when there is at least one run. Hint visibility follows
 * both the hint text and the injected preferences service, whose PreferencesUpdated event is kept
 * in sync by the PreferencesService setter and detached on Dispose. Three commands send a
 * function-help user action, switch between the long and short sub-prompt, and dismiss the hint
 * permanently by writing preferences. EventAggregator, Metadata and PreferencesService are
 * injected after construction and must be set before the commands, Update or Hint are used.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
  using Talrotro.FunctionBuilder.Common.Text;
  using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
  using Talrotro.FunctionBuilder.Services.Preferences;
  using Talrotro.FunctionBuilder.UI.Events;
  using Talrotro.FunctionBuilder.UI.Helpers;
  using Talrotro.FunctionBuilder.UI.Hintage;
  using Talrotro.FunctionBuilder.UI.Interfaces;
  using Talrotro.FunctionBuilder.UI.UserInput;
  using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
  using Microsoft.Practices.Prism.Commands;
  using Microsoft.Practices.Prism.Events;
  using Unity;

  public class PromptViewModel : BaseViewModel, IPrompt, IDisposable
  {
    /// <summary>
    /// One collection instance lives for the whole object, so bindings never need to rebind. Update
    /// clears and refills it in place, and the property setter rejects any other instance.
    /// </summary>
    private readonly ObservableCollection<TextRun> _promptTextRuns = new ObservableCollection<TextRun>();

    private string _shortDescription;
    private string _longDescription;

    private IPreferencesService _preferencesService;
    private bool _isVisible;

    public PromptViewModel()
    {
      // EventAggregator is read only when the command runs, so property injection after
      // construction is enough.
      FunctionHelpCommand = new DelegateCommand(() =>
      {
        UserActionSender.SendUserAction(
          EventAggregator,
          new UserActionData
          {
            UserAction = Enumerations.UserActionEnum.ShowFunctionHelp,
            OriginatingToken = null
          });
      });

      // Flips between long and short text and then recomputes SubPrompt from the stored
      // descriptions.
      MoreCommand = new DelegateCommand(() =>
      {
        IsLongSubPrompt = !IsLongSubPrompt;
        SetSubPrompt();
      });

      // Persists the choice before hiding, so the hint stays hidden the next time preferences are
      // read.
      DismissHintCommand = new DelegateCommand(() =>
      {
        PreferencesService.Preferences.ShowHintInPrompt = false;
        PreferencesService.WritePreferences();
        HintIsVisible = false;
      });
    }

    private DelegateCommand functionHelpCommand;
    public DelegateCommand FunctionHelpCommand
    {
      get { return functionHelpCommand; }
      set
      {
        if (functionHelpCommand == value)
        {
          return;
        }

        functionHelpCommand = value;
        OnPropertyChanged(nameof(FunctionHelpCommand));
      }
    }

    private DelegateCommand moreCommand;
    public DelegateCommand MoreCommand
    {
      get { return moreCommand; }
      set
      {
        if (moreCommand == value)
        {
          return;
        }

        moreCommand = value;
        OnPropertyChanged(nameof(MoreCommand));
      }
    }

    private DelegateCommand dismissHintCommand;
    public DelegateCommand DismissHintCommand
    {
      get { return dismissHintCommand; }
      set
      {
        if (dismissHintCommand == value)
        {
          return;
        }
        dismissHintCommand = value;
        OnPropertyChanged(nameof(DismissHintCommand));
      }
    }

    private IEventAggregator eventAggregator;
    [Dependency]
    public IEventAggregator EventAggregator
    {
      get { return eventAggregator; }
      set
      {
        if (eventAggregator == value)
        {
          return;
        }

        eventAggregator = value;
        OnPropertyChanged(nameof(EventAggregator));
      }
    }

    private IFunctionBuilderMetadata metadata;
    [Dependency]
    public IFunctionBuilderMetadata Metadata
    {
      get { return metadata; }
      set
      {
        if (metadata == value)
        {
          return;
        }

        metadata = value;
        OnPropertyChanged(nameof(Metadata));
      }
    }

    [Dependency]
    public ModelMetadataHelper MetadataHelper { get; set; }

    /// <summary>
    /// Detaches the handler from the previous service before attaching it to the new one, so
    /// swapping services never leaves two subscriptions; assigning null only detaches. No change
    /// notification is raised here.
    /// </summary>
    [Dependency]
    public IPreferencesService PreferencesService
    {
      get { return _preferencesService; }
      set
      {
        if (_preferencesService != null)
        {
          _preferencesService.PreferencesUpdated -= PreferencesServiceOnPreferencesUpdated;
        }

        _preferencesService = value;

        if (_preferencesService != null)
        {
          _preferencesService.PreferencesUpdated += PreferencesServiceOnPreferencesUpdated;
        }
      }
    }

    /// <summary>
    /// Mirrors the two stored hint flags onto the bindable properties whenever preferences change.
    /// </summary>
    private void PreferencesServiceOnPreferencesUpdated(object sender, EventArgs eventArgs)
    {
      if (PreferencesService != null)
      {
        HintIsVisible = PreferencesService.Preferences.ShowHintInPrompt;
        HintShouldAnimate = PreferencesService.Preferences.HintShouldAnimate;
      }
    }

    private string subPrompt;
    public string SubPrompt
    {
      get { return subPrompt; }
      set
      {
        if (string.Equals(subPrompt, value, StringComparison.Ordinal))
        {
          return;
        }

        subPrompt = value;
        OnPropertyChanged(nameof(SubPrompt));
      }
    }

    private string _hint;
    public string Hint
    {
      get { return _hint; }
      set
      {
        if (string.Equals(_hint, value, StringComparison.Ordinal))
        {
          return;
        }

        _hint = value;
        OnPropertyChanged(nameof(Hint));

        // The hint is visible only if DoShowHint is true, the text is not blank, and the
        // preference allows it. For example, a hint of "   " gives false. PreferencesService must
        // be set whenever the text actually changes, because it is dereferenced here without a
        // check.
        HintIsVisible = DoShowHint && !string.IsNullOrWhiteSpace(_hint) && PreferencesService.Preferences.ShowHintInPrompt;
        HintShouldAnimate = PreferencesService.Preferences.HintShouldAnimate;
      }
    }

    private string helpPath;
    public string HelpPath
    {
      get { return helpPath; }
      set
      {
        if (string.Equals(helpPath, value, StringComparison.Ordinal))
        {
          return;
        }

        helpPath = value;
        OnPropertyChanged(nameof(HelpPath));
      }
    }

    public bool IsVisible
    {
      get { return _isVisible; }
      set
      {
        if (_isVisible == value)
        {
          return;
        }
        _isVisible = value;
        OnPropertyChanged(nameof(IsVisible));
      }
    }

    private bool subPromptIsVisible;
    public bool SubPromptIsVisible
    {
      get { return subPromptIsVisible; }
      set
      {
        if (subPromptIsVisible == value)
        {
          return;
        }

        subPromptIsVisible = value;
        OnPropertyChanged(nameof(SubPromptIsVisible));
      }
    }

    private bool doShowHint;
    public bool DoShowHint
    {
      get { return doShowHint; }
      set
      {
        if (doShowHint == value)
        {
          return;
        }

        doShowHint = value;
        OnPropertyChanged(nameof(DoShowHint));
      }
    }

    private bool hintIsVisible;
    public bool HintIsVisible
    {
      get { return hintIsVisible; }
      set
      {
        if (hintIsVisible == value)
        {
          return;
        }

        hintIsVisible = value;
        OnPropertyChanged(nameof(HintIsVisible));
      }
    }

    private bool hintShouldAnimate;
    public bool HintShouldAnimate
    {
      get { return hintShouldAnimate; }
      set
      {
        if (hintShouldAnimate == value)
        {
          return;
        }

        hintShouldAnimate = value;
        OnPropertyChanged(nameof(HintShouldAnimate));
      }
    }

    private bool isLongSubPrompt;
    public bool IsLongSubPrompt
    {
      get { return isLongSubPrompt; }
      set
      {
        if (isLongSubPrompt == value)
        {
          return;
        }

        isLongSubPrompt = value;
        OnPropertyChanged(nameof(IsLongSubPrompt));
      }
    }

    private bool hasDescription;
    public bool HasDescription
    {
      get { return hasDescription; }
      set
      {
        if (hasDescription == value)
        {
          return;
        }

        hasDescription = value;
        OnPropertyChanged(nameof(HasDescription));
      }
    }

    private bool isTextMode;

    public bool IsTextMode
    {
      get { return isTextMode; }
      set
      {
        if (isTextMode == value)
        {
          return;
        }

        isTextMode = value;
        OnPropertyChanged(nameof(IsTextMode));
      }
    }

    /// <summary>
    /// Assigning the same instance is a no-op; any other value throws.
    /// </summary>
    public ObservableCollection<TextRun> PromptTextRuns
    {
      get { return _promptTextRuns; }
      set
      {
        if (_promptTextRuns == value)
        {
          return;
        }

        throw new InvalidOperationException("You may not set the PromptTextRuns property");
      }
    }

    /// <summary>
    /// On a fresh instance Hint is already null, so the setter returns early and preferences are
    /// not touched. Otherwise it clears the hint and recomputes visibility, which turns false.
    /// </summary>
    public void Initialize()
    {
      Hint = null;
    }

    /// <summary>
    /// Has three outcomes: a prompt from the context's cached function metadata, a prompt from
    /// metadata looked up by the autocomplete key, or a hidden prompt in every other case,
    /// including when no token is selected.
    /// </summary>
    public void Update(IFunctionBuilderViewModelContext context)
    {
      if (context.FunctionToken != null && context.SelectedToken != null )
      {
        // We have a function token and a selected token.
        // This means we selected an existing part of an expression, and so display appropriately.

        if (context.FunctionMetadata != null) // Use Cached metadata
        {
          // Classifies the selection as a function-id token or a parameter token. A parameter
          // value token counts as its parent parameter when that parent is a parameter token.
          var isFunctionId = context.SelectedToken as IFbFunctionIdTokenViewModel;
          var isParameterId = context.SelectedToken as IFbParameterTokenViewModel;
          if( isFunctionId == null && isParameterId == null)
          {
            var isValueToken = context.SelectedToken as IFbParameterValueTokenViewModel;
            if (isValueToken != null)
            {
              isParameterId = isValueToken.Parent as IFbParameterTokenViewModel;
            }
          }

          // The parameter id is passed only when a parameter was found and its id is not blank;
          // otherwise null is passed.
          var newPrompt = context.FunctionMetadata.GetPrompt(
            isFunctionId != null,
            isParameterId != null,
            (isParameterId != null && !string.IsNullOrWhiteSpace(isParameterId.ParameterId)) ? isParameterId.ParameterId : null).ToList();


          // Replacing the runs only when they differ means an unchanged prompt raises no
          // collection notifications.
          if (!TextRun.Equals(newPrompt, PromptTextRuns))
          {
            PromptTextRuns.Clear();
            newPrompt.ForEach(r => PromptTextRuns.Add(r));
          }
          IsVisible = PromptTextRuns.Count > 0;
          return;
        }
        else // We didnt have a function Id so maybe we're starting to form a new function
        {
          // This branch applies only while a function-id token is selected and autocomplete has a
          // non-blank key. That key is looked up in the global metadata.
          if (!string.IsNullOrWhiteSpace(context.AcSelectedKey) && context.SelectedToken is IFbFunctionIdTokenViewModel)
          {
            IFunctionMetadata functionMetadata;
            if (Metadata.TryGetFunctionMetadata(context.AcSelectedKey, out functionMetadata, false))
            {
              // Builds the prompt as though the function id is selected, passing the found
              // function's own Id.
              var newPrompt = functionMetadata.GetPrompt(true, false, functionMetadata.Id).ToList();
              if (!TextRun.Equals(newPrompt, PromptTextRuns))
              {
                PromptTextRuns.Clear();
                newPrompt.ForEach(r => PromptTextRuns.Add(r));
              }

              IsVisible = PromptTextRuns.Count > 0;
              return;
            }
          }
        }
      }

      // Otherwise hide the prompt.
      IsVisible = false;
    }

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Only the first call with true detaches the preferences handler. A call with false does
    /// nothing and does not mark the object disposed.
    /// </summary>
    public void Dispose(bool isDisposing)
    {
      if (isDisposing && !_isDisposed)
      {
        _isDisposed = true;

        if (PreferencesService != null)
        {
          _preferencesService.PreferencesUpdated -= PreferencesServiceOnPreferencesUpdated;
        }
      }
    }

    /// <summary>
    /// If the chosen description is blank, SubPrompt keeps its previous value instead of being
    /// cleared.
    /// </summary>
    private void SetSubPrompt()
    {
      if (IsLongSubPrompt && !string.IsNullOrWhiteSpace(_longDescription))
      {
        SubPrompt = _longDescription;
      }

      if (!IsLongSubPrompt && !string.IsNullOrWhiteSpace(_shortDescription))
      {
        SubPrompt = _shortDescription;
      }

      // HasDescription is true when a non-blank long description differs from the short one. For
      // example, short "Sum" and long "Sum" give false, so there is nothing more to show.
      HasDescription = !string.IsNullOrWhiteSpace(_longDescription) && !string.Equals(_longDescription, _shortDescription);
    }

    private bool _isDisposed = false;
  }
}
