namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Text token holding free text outside any function.
    /// </summary>
    public interface IFbTextBlockTokenViewModel : IFbTextTokenViewModel
    {
    }
}
