/*
 * Text token view model that adds only a literal-value flag.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbParameterIdTokenViewModel : IFbTextTokenViewModel
    {
        bool IsValueLiteral { get; set; }
    }
}
