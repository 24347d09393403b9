using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Resets special keys on every sub-token, then enables a set only on the edit token. With no
    /// edit token, every token ends up with none.
    /// </summary>
    public class EnableSpecialKeys : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EnableSpecialKeys");

            // Disable special keys as universal fallback except where explicitly set below.
            context.TokenHierarchy.GetAllSubTokens().ToList().ForEach((t) => t.SpecialKeysEnabled = SpecialKeysEnabledFlags.None);

            // The checks run in order: a function id token wins over the optional-parameter-id
            // mode.
            if (context.EditToken != null)
            {
                // Can only edit towards the right...
                if (context.EditToken is IFbFunctionIdToken)
                    context.EditToken.SpecialKeysEnabled = SpecialKeysEnabledFlags.TabFromFunctionId;
                // Can only edit towards the right and down (ie, constructing a new parameter)
                else if (context.UserInputMode == UserInputModeEnum.EditOptionalParameterId)
                    context.EditToken.SpecialKeysEnabled = SpecialKeysEnabledFlags.TabRight | SpecialKeysEnabledFlags.TabDown;
                else
                    context.EditToken.SpecialKeysEnabled = SpecialKeysEnabledFlags.TabLeft | SpecialKeysEnabledFlags.TabRight;
            }
        }
    }
}
