/*
 * Declares a dispatcher contract whose logger and function provider are filled by Unity property
 * injection; callers then pass a context to UpdateUserActionContext.
 */
using Talrotro.FunctionBuilder.Common.Logging;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    public interface IUserActionDispatcher
    {
        [Dependency]
        IFbLogger Logger { get; set; }

        [Dependency]
        DispatcherFunctionProvider FunctionProvider { get; set; }

        // public entry point - to service a user request
        void UpdateUserActionContext(IUserActionContext context);
    }
}
