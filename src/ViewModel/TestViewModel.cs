/*
 * Exposes one command whose action does nothing when executed, and no other state.
 */
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
  public class TestViewModel
  {
    public TestViewModel()
    {
      ButtonClickCommand = new DelegateCommand(() =>
      {
      });
    }

    public DelegateCommand ButtonClickCommand { get; set; }
  }
}
