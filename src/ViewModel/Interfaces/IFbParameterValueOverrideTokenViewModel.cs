/*
 * Declares the same override id, value and literal flags as IFbOverrideTokenViewModel, as a
 * separate type.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbParameterValueOverrideTokenViewModel : IFbTokenViewModel
    {
        string OverrideId { get; set; }

        bool IsOverrideIdLiteral { get; set; }

        string OverrideValue { get; set; }

        bool IsOverrideValueLiteral { get; set; }
    }
}
