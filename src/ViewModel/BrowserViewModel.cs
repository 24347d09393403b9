/*
 * Dialog view model holding a URL that raises change notification only when the value differs by
 * ordinal comparison, and whose Initialize passes the instance straight to the caller's callback.
 */
using System;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
  using Talrotro.FunctionBuilder.UI.Interfaces;

  public class BrowserViewModel : BaseViewModel, IDialogViewModel
  {
    private string url;
    public string Url
    {
      get { return url; }
      set
      {
        if (string.Equals(url, value, StringComparison.Ordinal))
        {
          return;
        }

        url = value;
        OnPropertyChanged(nameof(Url));
      }
    }

    public void Initialize(Action<IDialogViewModel> initializeCallback)
    {
      initializeCallback(this);
    }
  } 
}
