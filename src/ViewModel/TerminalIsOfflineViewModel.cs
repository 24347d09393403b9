using Microsoft.Practices.Prism.Commands;
using Talrotro.FunctionBuilder.Common.ComponentFramework;
using Talrotro.FunctionBuilder.Common.Extension;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// Holds no state or commands; it exists only to be the view model for the offline placeholder.
    /// </summary>
    public class TerminalIsOfflineViewModel : BaseViewModel
	{
		
	}
}
