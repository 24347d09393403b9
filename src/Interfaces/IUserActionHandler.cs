/*
 * Handles user-action data against the view model it is given; it is IDisposable, so its owner
 * disposes it.
 */
using System;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IUserActionHandler : IDisposable
    {
        IFunctionBuilderViewModel ViewModel { get; set; }

        void HandleUserAction(UserActionData userActionData);
    }
}
