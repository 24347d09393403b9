/*
 * Drives which autocomplete panel is shown beside the function editor and forwards keyboard and
 * context actions to it. Callers hand a user action context to DoAutocompleteActions. Each action
 * either toggles the panel, reacts to an edit-context change, or is routed to the current display
 * view model, and actions that name a display go through ShowMappedUi. ShowMappedUi maps the
 * action to a display kind and a filter kind, creates a matching view model through the Unity
 * factory by the enum name, and installs it with SetAutocompleteDisplay. AutocompleteDisplay and
 * CurrentAutocompleteDisplay change together, while IsAutocompleteVisible and
 * IsAutocompleteSubpanelVisible follow from the kind chosen. Collaborators arrive by Unity
 * property injection, so they are set only after construction and must be in place before any
 * action is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;


namespace Talrotro.FunctionBuilder.UI.ViewModel
{
  //---------------------------------------------------------------------------------------
  public class AutocompleteControllerViewModel : BaseViewModel, IAutocomplete
  {
    //-------------------------------------------------------------------------------------
    public AutocompleteControllerViewModel()
    {
    }

    //-------------------------------------------------------------------------------------
    [Dependency]public IFbLogger Logger { get; set; }
    /// <summary>Injected dependency: the PRISM event aggregator. No "publisher" classes
    /// are needed, to route events from one class to another. Anyone with access to the
    /// same event aggregator can fire and subscribe to events.</summary>
    [Dependency]
    public IEventAggregator EventAggregator
    {
      get { return _eventAggregator; }
      set { _eventAggregator = value; }
    }
    private IEventAggregator _eventAggregator;

    /// <summary>Injected dependency: factory allows us to create views and viewmodels
    /// at run-time, dependent on the content.</summary>
    [Dependency] public IUnityFactory Factory { get; set; }

    [Dependency]public IFunctionBuilderMetadata Metadata { get; set; }

    /// <summary>
    /// Reads the edit token: in ContextChanged it decides which action fits the token, and it
    /// supplies parameter metadata whose ValueFormatString is copied onto a newly created display.
    /// </summary>
    [Dependency] public ModelMetadataHelper MetadataHelper { get; set; }

    //-------------------------------------------------------------------------------------
    /// <summary>Get the current autocomplete display we want</summary>
    public IAutocompleteViewModel AutocompleteDisplay
    {
      get { return autocompleteDisplay; }
      set
      {
        // Raises a change notification only when a different instance is assigned;
        // ClearAutocompleteDisplay sets it to null to remove the panel from the bound view.
        if (autocompleteDisplay != value)
        {
          autocompleteDisplay = value;
          OnPropertyChanged(nameof(AutocompleteDisplay));
        }
      }
    }
    private IAutocompleteViewModel autocompleteDisplay;

    //-------------------------------------------------------------------------------------
    /// <summary>True if the autocomplete list should be shown</summary>
    public bool IsAutocompleteVisible
    {
      get { return _isAutocompleteVisible; }
      set
      {
        if (_isAutocompleteVisible != value)
        {
          _isAutocompleteVisible = value;
          OnPropertyChanged(nameof(IsAutocompleteVisible));
        }
      }
    }
    private bool _isAutocompleteVisible;

    /// <summary>
    /// Get the current autocomplete matches
    /// </summary>
    public IEnumerable<object> GetCurrentMatches()
    {
      // With no display installed, callers get an empty array rather than null, so they can
      // enumerate the result without a check.
      if (AutocompleteDisplay != null)
        return AutocompleteDisplay.GetCurrentMatches();
      return new object[0];
    }

    //-------------------------------------------------------------------------------------
    /// <summary>Get the things we need out of the autocomplete views to generate the
    /// proper hints (and/or the autotext portion of the markedup text)</summary>
    public void SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
    {
      // The display kind is written into the context even when AutocompleteDisplay is null, so the
      // context always carries it; only a live display adds its own properties after that.
      autocompleteContext.CurrentAutocompleteDisplay = CurrentAutocompleteDisplay;
      if (AutocompleteDisplay != null)
        AutocompleteDisplay.SetPropertiesInAutocompleteContext(autocompleteContext);

    }
      //-------------------------------------------------------------------------------------
      /// <summary>Get the current autocomplete display we're in</summary>
      public AutocompleteDisplayEnum CurrentAutocompleteDisplay
    {
      get { return currentAutocompleteDisplays; }
      set
      {
        if (currentAutocompleteDisplays != value)
        {
          currentAutocompleteDisplays = value;
          OnPropertyChanged(nameof(CurrentAutocompleteDisplay));
        }
      }
    }
    /// <summary>
    /// Kept in step with AutocompleteDisplay by SetAutocompleteDisplay and
    /// ClearAutocompleteDisplay; ShowMappedUi compares against it to decide whether to build a new
    /// view model or reset the current one.
    /// </summary>
    private AutocompleteDisplayEnum currentAutocompleteDisplays;

    /// <summary>
    /// SetAutocompleteDisplay sets this from the display kind, and
    /// SetIsAutocompleteSubpanelVisibleFromAutocompleteDisplay can later change it for a field
    /// list.
    /// </summary>
    public bool IsAutocompleteSubpanelVisible
    {
      get { return _isAutocompleteSubpanelVisible; }
      set
      {
        if (_isAutocompleteSubpanelVisible != value)
        {
          _isAutocompleteSubpanelVisible = value;
          OnPropertyChanged(nameof(IsAutocompleteSubpanelVisible));
        }
      }
    }
    private bool _isAutocompleteSubpanelVisible;

    //-------------------------------------------------------------------------------------
    public void DoAutocompleteActions(IUserActionContext context)
    {
      // Actions run in the order they appear in the context, each seeing the state left by the
      // previous one; ToList takes a snapshot of the sequence before any action runs.
      context.AutocompleteActions.ToList().ForEach(action => DoAutocompleteAction(action, context));
    }

    //-------------------------------------------------------------------------------------
    public IAutocompleteActionOnSelect GetActionOnSelect(AutocompleteViewModelAction action, IUserActionContext context)
    {
      // Returns null when no display is installed, so callers must treat null as nothing to do on
      // selection.
      if (AutocompleteDisplay == null)
        return null;
      return AutocompleteDisplay.GetActionOnSelect(action, context);
    }

    //-------------------------------------------------------------------------------------
    public void GetViewModelContext(IFunctionBuilderViewModelContext context)
    {
      // Lets the installed display contribute to the view model context; nothing is added when no
      // display is installed.
      if (AutocompleteDisplay != null)
        AutocompleteDisplay.GetViewModelContext(context);
    }

    //-------------------------------------------------------------------------------------
    private void DoAutocompleteAction(AutocompleteViewModelAction action, IUserActionContext context)
    {
      // ToggleAutocomplete and EditContextChanged are handled before the null check on
      // AutocompleteDisplay because they are the only actions here that can bring a display up
      // from nothing; every other action is dropped while no display is installed.
      if (action.Action == AutocompleteViewModelActionEnum.ToggleAutocomplete)
      {
        if (CurrentAutocompleteDisplay == AutocompleteDisplayEnum.AcInactive)
        {
          // force "show list" action if we're turning on the autotcomplete panel
          action.Action = AutocompleteViewModelActionEnum.ShowList;
          // ContextChanged does not use action.Action to pick the display, since the metadata
          // helper chooses from the edit token, so the rewritten ShowList is what the display
          // later sees in Update. Nothing is shown when the context has no edit token.
          ContextChanged(action, context);
        }
        else
        {
          // Any active kind toggles the panel off, leaving AcInactive, a null display and a hidden
          // list.
          ClearAutocompleteDisplay();
        }
      }
      else if (action.Action == AutocompleteViewModelActionEnum.EditContextChanged)
      {
        // The display is rebuilt or reset from the new edit token first; the IsNoAutocomplete
        // check that follows only hides the list, leaving the display object and
        // CurrentAutocompleteDisplay unchanged.
        ContextChanged(action, context);
        // corner case: $ on empty string - don't show the autocomplete list at all
        if (context.ParameterToken != null && context.ParameterToken.IsNoAutocomplete)
          IsAutocompleteVisible = false;
      }
      else if (AutocompleteDisplay != null)
      {
        switch (action.Action)
        {
          case AutocompleteViewModelActionEnum.MoveDown:
          case AutocompleteViewModelActionEnum.MoveUp:
            // Both directions go to one call; the direction travels to the display as the enum
            // value.
            AutocompleteDisplay.MoveSelection(action.Action, context);
            break;

          case AutocompleteViewModelActionEnum.Update:
            // Update re-runs the full context handling, so it can replace the display with another
            // kind when the edit token now calls for one.
            ContextChanged(action, context);
            break;

          case AutocompleteViewModelActionEnum.ToggleInsideAutocomplete:
            AutocompleteDisplay.ToggleInsideAutocomplete(action, context);
            // Toggling inside a field list can open or close its format or overrides area, so the
            // subpanel flag is recomputed right after; for any other display kind the call leaves
            // the flag as it was.
            SetIsAutocompleteSubpanelVisibleFromAutocompleteDisplay();
            break;

          case AutocompleteViewModelActionEnum.ToggleShowMore:
            AutocompleteDisplay.ToggleShowMore(action, context);
            break;

          case AutocompleteViewModelActionEnum.ToggleLiteralValueEditor:
            AutocompleteDisplay.ToggleLiteralValueEditor(action, context);
            break;
          case AutocompleteViewModelActionEnum.ShowExtendedDescription:
            AutocompleteDisplay.ShowExtendedDescription(action, context);
            break;
          default:
            // Any other action, typically one of the Show values, is treated as a request for a
            // display kind; an action that GetDisplayEnumForAction does not map falls to
            // AcInactive and closes the panel.
            ShowMappedUi(action, context);
            break;
        }
      }
    }

    public void SetIsAutocompleteSubpanelVisibleFromAutocompleteDisplay()
    {
      // Only a field list display changes the flag; for any other kind, including no display at
      // all, the current value is kept.
      if (AutocompleteDisplay is AutocompleteFieldListViewModel autocompleteDisplayFieldList)
        IsAutocompleteSubpanelVisible = autocompleteDisplayFieldList.IsFieldFormatVisible ||
          autocompleteDisplayFieldList.IsOverridesListVisible;
    }

    //-------------------------------------------------------------------------------------
    private void ContextChanged(AutocompleteViewModelAction action, IUserActionContext context)
    {
      if (action == null)
        throw new ArgumentNullException(nameof(action));
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      // Without an edit token there is nothing to decide from, so the display and all flags stay
      // as they are.
      var editToken = context.EditToken;

      if (editToken != null)
      {
        // ask helper what to show
        var newAction = MetadataHelper.GetAutocompleteViewModelAction(editToken);
        // Only the helper's choice drives ShowMappedUi; the incoming action is kept and passed to
        // the display's Update below.
        var replyAction = new AutocompleteViewModelAction { Action = newAction };
        // ShowMappedUi runs first so that Update reaches the display that fits the new token,
        // which may be a freshly created one that has already been reset once.
        ShowMappedUi(replyAction, context);

        // let view model adjust itself to new context
        if (AutocompleteDisplay != null)
          AutocompleteDisplay.Update(action, context);
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>turn on AutocompleteDisplayEnum associated with the action</summary>
    private void ShowMappedUi(AutocompleteViewModelAction action, IUserActionContext context)
    {
      // Worked example: ShowParameterIdList maps to AcList with the parameter-id filter, while
      // ShowList maps to AcList with no filter; if AcList is already current, either one only
      // resets the existing list and swaps its filter.
      var probableAction = action.Action;
      var desiredDisplay = GetDisplayEnumForAction(probableAction);

      try
      {
        // Same kind means the existing view model is reused; a new one is built only when the kind
        // changes.
        if (CurrentAutocompleteDisplay != desiredDisplay)
        {
          // changing display type
          if (desiredDisplay == AutocompleteDisplayEnum.AcInactive)
          {
            ClearAutocompleteDisplay();
          }
          else
          {
            // The factory is keyed by the enum name, so each display kind needs a registration
            // under exactly that name; a null result is logged and leaves the previous display in
            // place.
            var vm = Factory.Create<IAutocompleteViewModel>(desiredDisplay.ToString());
            if (vm != null)
            {
              // The format string is copied only when the helper finds parameter metadata for the
              // edit token; otherwise the new view model keeps whatever value it already had.
              if (MetadataHelper.TryGetParameterMetadata(context.EditToken,
                out IParameterMetadata parameterMetadata))
              {
                vm.ValueFormatString = parameterMetadata.ValueFormatString;
              }
              // The filter is applied after installation, so the display has already been reset
              // against the context when it receives its filter view model.
              SetAutocompleteDisplay(desiredDisplay, vm, context);
              SetAutocompleteDisplayFilter(vm, probableAction);
            }
            else
            {
              Logger.GetLogger(this)
                .Error($"Can't create VM for desiredDisplay {desiredDisplay}");
            }
          }
        }
        else
        {
          // allow it to reset itself again to new context
          if (AutocompleteDisplay != null)
          {
            // Reset runs before the filter is replaced; with no display installed, the filter step
            // below also does nothing.
            AutocompleteDisplay.Reset(context);
          }

          SetAutocompleteDisplayFilter(AutocompleteDisplay, probableAction);
        }
      }
      catch (Exception ex)
      {

        // When a logger is injected, errors are logged and not rethrown, leaving whatever display
        // state was reached before the failure; without a logger the exception goes back to the
        // caller.
        if (Logger != null)
        {
          var message = $"Error in ShowMappedUi for desiredDisplay {desiredDisplay}";
          Logger.GetLogger(this).ErrorException(message, ex);
        }
        else
        {
          throw ex;
        }
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>Set the "filter" (list of choices) for this viewmodel, if any</summary>
    private void SetAutocompleteDisplayFilter(IAutocompleteViewModel vm, 
      AutocompleteViewModelActionEnum actionEnum)
    {
      if (vm != null)
      {
        var displayFilter = GetAutocompleteFilterUiViewModelForAction(actionEnum);
        // A fresh filter view model is created on every call, and actions that map to no filter
        // set null, removing any filter left from an earlier action.
        vm.AutocompleteFilterUiViewModel = (displayFilter != AutocompleteFilterUiEnum.AcFilterUiNone) ?
          Factory.Create<IAutocompleteFilterUiViewModel>(displayFilter.ToString()) : null;
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>Remove autocomplete list</summary> 
    private void ClearAutocompleteDisplay()
    {
      // All three bound properties are reset together, so views never see an inactive kind paired
      // with a visible list.
      CurrentAutocompleteDisplay = AutocompleteDisplayEnum.AcInactive;
      AutocompleteDisplay = null; // empty view
      IsAutocompleteVisible = false;
    }

    //-------------------------------------------------------------------------------------
    /// <summary>Set the chosen autocomplete display viewmodel</summary>
    private void SetAutocompleteDisplay(AutocompleteDisplayEnum ade, 
      IAutocompleteViewModel vm, IUserActionContext context)
    {
      // The kind is set before the display, and Reset runs only once the new display is the
      // current one; vm must not be null, since Reset is called on it directly.
      CurrentAutocompleteDisplay = ade;
      AutocompleteDisplay = vm;

      AutocompleteDisplay.Reset(context);

      // Callers here only pass active kinds, so this ends up true, making the list visible again
      // even if an earlier IsNoAutocomplete check hid it.
      IsAutocompleteVisible = ade != AutocompleteDisplayEnum.AcInactive;
      // These nine kinds show the subpanel; every other kind, including AcList and
      // AcBqlPredicateEditor, hides it.
      if (ade == AutocompleteDisplayEnum.AcCalendarOrFiscalPeriod ||
        ade == AutocompleteDisplayEnum.AcDateRelativeToEndDate ||
        ade == AutocompleteDisplayEnum.AcDateRelativeToStartDate ||
        ade == AutocompleteDisplayEnum.AcDateRelativeToToday ||
        ade == AutocompleteDisplayEnum.AcDeltaDate ||
        ade == AutocompleteDisplayEnum.AcFieldList ||
        ade == AutocompleteDisplayEnum.AcFunctionList ||
        ade == AutocompleteDisplayEnum.AcDerivativeIdentifier ||
        ade == AutocompleteDisplayEnum.AcBqrWindowEditor)
      {
        IsAutocompleteSubpanelVisible = true;
      }
      else
      {
        IsAutocompleteSubpanelVisible = false;
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>Get the autcomplete display that corresponds to the action</summary>
    private AutocompleteDisplayEnum GetDisplayEnumForAction(AutocompleteViewModelActionEnum action)
    {
      AutocompleteDisplayEnum desiredDisplay;

      // Both ShowList and ShowParameterIdList map to AcList; they differ only in the filter chosen
      // by GetAutocompleteFilterUiViewModelForAction. Any action without a case here, such as
      // MoveUp, yields AcInactive.
      switch (action)
      {
        case AutocompleteViewModelActionEnum.ShowList:
          desiredDisplay = AutocompleteDisplayEnum.AcList;
          break;
        case AutocompleteViewModelActionEnum.ShowPickFromCalendar:
          desiredDisplay = AutocompleteDisplayEnum.AcPickDateFromCalendar;
          break;
        case AutocompleteViewModelActionEnum.ShowTypeADate:
          desiredDisplay = AutocompleteDisplayEnum.AcTypeADate;
          break;
        case AutocompleteViewModelActionEnum.ShowCalendarOrFiscalPeriod:
          desiredDisplay = AutocompleteDisplayEnum.AcCalendarOrFiscalPeriod;
          break;
        case AutocompleteViewModelActionEnum.ShowDateRelativeToToday:
          desiredDisplay = AutocompleteDisplayEnum.AcDateRelativeToToday;
          break;
        case AutocompleteViewModelActionEnum.ShowDateRelativeToStartDate:
          desiredDisplay = AutocompleteDisplayEnum.AcDateRelativeToStartDate;
          break;
        case AutocompleteViewModelActionEnum.ShowDateRelativeToEndDate:
          desiredDisplay = AutocompleteDisplayEnum.AcDateRelativeToEndDate;
          break;
        case AutocompleteViewModelActionEnum.ShowDeltaDate:
          desiredDisplay = AutocompleteDisplayEnum.AcDeltaDate;
          break;
        case AutocompleteViewModelActionEnum.ShowFieldList:
          desiredDisplay = AutocompleteDisplayEnum.AcFieldList;
          break;
        case AutocompleteViewModelActionEnum.ShowFunctionList:
          desiredDisplay = AutocompleteDisplayEnum.AcFunctionList;
          break;
        case AutocompleteViewModelActionEnum.ShowDerivativeIdentifierUi:
          desiredDisplay = AutocompleteDisplayEnum.AcDerivativeIdentifier;
          break;
        case AutocompleteViewModelActionEnum.ShowParameterIdList:
          desiredDisplay = AutocompleteDisplayEnum.AcList;
          break;
        case AutocompleteViewModelActionEnum.ShowBqrWindowEditor:
          desiredDisplay = AutocompleteDisplayEnum.AcBqrWindowEditor;
          break;
        case AutocompleteViewModelActionEnum.ShowBqlPredicateUi:
          desiredDisplay = AutocompleteDisplayEnum.AcBqlPredicateEditor;
          break;
        case AutocompleteViewModelActionEnum.ShowInactive:
        default:
          desiredDisplay = AutocompleteDisplayEnum.AcInactive;
          break;
      }

      return desiredDisplay;
    }

    //-------------------------------------------------------------------------------------
    /// <summary>get the ui autocomplete element to attach to the desired action</summary>
    private AutocompleteFilterUiEnum GetAutocompleteFilterUiViewModelForAction(
      AutocompleteViewModelActionEnum action)
    {
      AutocompleteFilterUiEnum display;

      // Only ShowParameterIdList gets a filter; every other action yields AcFilterUiNone, which
      // SetAutocompleteDisplayFilter turns into null.
      switch (action)
      {
        case AutocompleteViewModelActionEnum.ShowParameterIdList:
          display = AutocompleteFilterUiEnum.AcFilterUiParameterId;
          break;
        default:
          display = AutocompleteFilterUiEnum.AcFilterUiNone;
          break;
      }

      return display;
    }

    //-------------------------------------------------------------------------------------
    private void ShowCalendar(AutocompleteViewModelAction action)
    {
      // Publishes through the shared event aggregator, so whichever subscriber handles
      // ShowDialogEvent opens the calendar dialog at 200 by 200; nothing here waits for a result.
      EventAggregator.GetEvent<ShowDialogEvent>().Publish(
        new ShowDialogInfo { DialogType = ShowDialogEnum.CalendarDialog, Title = "Select a Date", Width = 200, Height = 200 });
    }

    //-------------------------------------------------------------------------------------
    private void ShowDateSelection(AutocompleteViewModelAction action)
    {
      // Follows the same pattern as ShowCalendar, asking for the date-selection dialog at 400 by
      // 150.
      EventAggregator.GetEvent<ShowDialogEvent>().Publish(
        new ShowDialogInfo { DialogType = ShowDialogEnum.DateSelectionDialog, Title = "Select a Date", Width = 400, Height = 150 });
    }
  }
}
