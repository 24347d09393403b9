/*
 * Creates UI automation ids from a user-action context.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    public interface IUiAutomationHelper
    {
        void CreateAutomationIds(IUserActionContext context);
    }
}
