/*
 * Updates errors and warnings for a context. It receives its own call counter, a function that
 * returns the current master counter, and an object to synchronize on.
 */
using System;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.ErrorsAndWarnings
{
    public interface IErrorsAndWarningsProcessor
    {
        IFunctionBuilderViewModel ViewModel { get; set; }
        void UpdateErrorsAndWarnings(UserActionContext context, long handleCallCounter,
            Func<long> getMasterHandleCallCounter, object synchronizationObject);
    }
}
