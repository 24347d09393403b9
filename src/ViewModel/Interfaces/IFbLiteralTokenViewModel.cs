/*
 * Token view model holding literal text alongside an FbLiteralTokenValueEnum value.
 */
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbLiteralTokenViewModel : IFbTokenViewModel
    {
        string Text { get; set; }

        FbLiteralTokenValueEnum LiteralTokenValue { get; set; }

    }
}
