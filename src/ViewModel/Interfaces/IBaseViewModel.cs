namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Marks a view model built on BaseViewModel.
    /// </summary>
    public interface IBaseViewModel
    {
    }
}
