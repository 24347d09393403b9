/*
 * Adds a settable Text string to the base token view model contract.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbTextTokenViewModel : IFbTokenViewModel
    {
        string Text { get; set; }
    }
}
