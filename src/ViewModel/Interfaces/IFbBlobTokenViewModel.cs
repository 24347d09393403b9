/*
 * Text token view model that adds visibility and a literal-value flag.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbBlobTokenViewModel : IFbTextTokenViewModel
    {
        bool IsVisible { get; set; }

        bool IsValueLiteral { get; set; }
    }
}
