namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Text token holding a function id.
    /// </summary>
    public interface IFbFunctionIdTokenViewModel : IFbTextTokenViewModel
    {
    }
}
