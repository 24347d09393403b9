/*
 * Context menu entry view model carrying a header, a user action, an integer group and a selection
 * flag, each raising change notification only on a real change. Execute runs the attached delegate
 * when one is set. Dispose detaches that delegate once, so later Execute calls do nothing.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Menu
{
  using Talrotro.FunctionBuilder.UI.Enumerations;

  public class ContextMenuItemViewModel : BaseViewModel, IDisposable
  {
    private string _header;
    public string Header
    {
      get { return _header; }
      set
      {
        if (string.Equals(_header, value, StringComparison.Ordinal))
        {
          return;
        }

        _header = value;
        OnPropertyChanged(nameof(Header));
      }
    }

    private UserActionEnum _userAction;
    public UserActionEnum UserAction
    {
      get { return _userAction; }
      set
      {
        if (_userAction == value)
        {
          return;
        }

        _userAction = value;
        OnPropertyChanged(nameof(UserAction));
      }
    }

    private int _actionGroup;
    public int ActionGroup
    {
      get { return _actionGroup; }
      set
      {
        if (_actionGroup == value)
        {
          return;
        }

        _actionGroup = value;
        OnPropertyChanged(nameof(ActionGroup));
      }
    }

    private bool isSelected;
    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        if (isSelected == value)
        {
          return;
        }

        isSelected = value;
        OnPropertyChanged(nameof(IsSelected));
      }
    }

    private Action executeAction;
    public Action ExecuteAction
    {
      get { return executeAction; }
      set
      {
        if (executeAction == value)
        {
          return;
        }

        executeAction = value;
        OnPropertyChanged(nameof(ExecuteAction));
      }
    }

    /// <summary>
    /// Does nothing when no action is attached, including after disposal.
    /// </summary>
    public void Execute()
    {
      if (ExecuteAction != null)
      {
        ExecuteAction();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the first call does any work. Clearing ExecuteAction goes through its setter, so
    /// listeners get a change notification for it.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
      if (!_isDisposed)
      {
        _isDisposed = true;
        if (isDisposing)
        {
          // free managed resources.
          ExecuteAction = null;
        }
      }
    }

    private bool _isDisposed = false;
  }
}
