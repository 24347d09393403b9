using System;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    /// <summary>
    /// Initializes a dialog view model with a callback that receives an IDialogViewModel.
    /// </summary>
    public interface IDialogViewModel
    {
        void Initialize(Action<IDialogViewModel> initializeCallback);
    }
}
