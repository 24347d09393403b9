/*
 * Token view model holding an override id and value, each with its own literal flag.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbOverrideTokenViewModel : IFbTokenViewModel
    {
        string OverrideId { get; set; }

        bool IsOverrideIdLiteral { get; set; }

        string OverrideValue { get; set; }

        bool IsOverrideValueLiteral { get; set; }
    }
}
