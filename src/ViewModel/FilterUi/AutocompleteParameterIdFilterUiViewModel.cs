/*
 * Filter state for the parameter-id autocomplete list, with three flags selecting optional
 * parameters only, overrides only, or everything. Setting a flag to true installs a matching
 * FilterPredicate, sets whether column headers show, and raises FilterChangedEvent so listeners
 * can refilter. Setting a flag to false changes only that flag, and the setters do not clear the
 * other flags. Each predicate lets through any item that is not a KeyDescriptionTuple.
 */
using System;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.FilterUi
{
  public class AutocompleteParameterIdFilterUiViewModel : BaseViewModel, IAutocompleteFilterUiViewModel
  {
    private bool _doShowOptionalParameters;
    private bool _doShowOverrides;
    private bool _doShowBoth;

    /// <summary>
    /// Starts with the show-everything predicate and headers on; the event raised here reaches no
    /// one, because nothing can have subscribed yet.
    /// </summary>
    public AutocompleteParameterIdFilterUiViewModel()
    {
      DoShowBoth = true;
    }

    private Predicate<object> filterPredicate;
    public Predicate<object> FilterPredicate
    {
      get { return filterPredicate; }
      set
      {
        if (filterPredicate == value)
        {
          return;
        }

        filterPredicate = value;
        OnPropertyChanged(nameof(FilterPredicate));
      }
    }

    public bool DoShowOptionalParameters
    {
      get { return _doShowOptionalParameters; }
      set
      {
        if (_doShowOptionalParameters == value)
        {
          return;
        }

        _doShowOptionalParameters = value;
        OnPropertyChanged(nameof(DoShowOptionalParameters));

        if (_doShowOptionalParameters)
        {
          // Keeps tuples whose IsOverride is false and hides headers; for example, an override
          // tuple is filtered out, but a plain string item still passes.
          FilterPredicate = (o =>
          {
            var kdt = o as KeyDescriptionTuple;
            return (kdt == null) || (kdt.IsOverride == false);
          });

          IsShowColumnHeaders = false;

          OnFilterChangedEvent();
        }
      }
    }

    public bool DoShowOverrides
    {
      get { return _doShowOverrides; }
      set
      {
        if (_doShowOverrides == value)
        {
          return;
        }

        _doShowOverrides = value;
        OnPropertyChanged(nameof(DoShowOverrides));

        if (_doShowOverrides)
        {
          // Keeps only override tuples, plus any non-tuple item, and turns headers back on.
          FilterPredicate = (o =>
          {
            var kdt = o as KeyDescriptionTuple;
            return (kdt == null) || (kdt.IsOverride);
          });

          IsShowColumnHeaders = true;

          OnFilterChangedEvent();
        }
      }
    }

    public bool DoShowBoth
    {
      get { return _doShowBoth; }
      set
      {
        if (_doShowBoth == value)
        {
          return;
        }

        _doShowBoth = value;
        OnPropertyChanged(nameof(DoShowBoth));

        if (_doShowBoth)
        {
          FilterPredicate = (o =>
          {
            return true;
          });

          IsShowColumnHeaders = true;

          OnFilterChangedEvent();
        }
      }
    }

    public void Reset()
    {
      DoShowBoth = true;
    }

    /// <summary>
    /// Only the first true flag, checked in the order optional, overrides, both, decides which flag
    /// is switched on next. If none is true, nothing changes.
    /// </summary>
    public void ToggleInsideAutocomplete(AutocompleteViewModelAction action, IUserActionContext context)
    {
      if (DoShowOptionalParameters)
      {
        DoShowOverrides = true;
      }
      else if (DoShowOverrides)
      {
        DoShowBoth = true;
      }
      else if (DoShowBoth)
      {
        DoShowOptionalParameters = true;
      }
    }

    private bool isShowColumnHeaders;
    public bool IsShowColumnHeaders
    {
      get { return isShowColumnHeaders; }
      set
      {
        if (isShowColumnHeaders == value)
        {
          return;
        }

        isShowColumnHeaders = value;
        OnPropertyChanged(nameof(IsShowColumnHeaders));
      }
    }

    public event EventHandler FilterChangedEvent;

    /// <summary>
    /// The null-conditional call makes raising the event a no-op when there are no subscribers.
    /// </summary>
    private void OnFilterChangedEvent()
    {
      FilterChangedEvent?.Invoke(this, EventArgs.Empty);
    }
  }
}
