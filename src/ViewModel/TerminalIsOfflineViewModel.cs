/*
 * View model that adds no members of its own to BaseViewModel.
 */
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class TerminalIsOfflineViewModel : BaseViewModel
	{
		
	}
}
