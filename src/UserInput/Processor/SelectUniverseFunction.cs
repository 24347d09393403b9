/*
 * Applies the universe function chosen in the action data to the parameter value that owns the
 * token being edited, and sets that parameter's flags from it.
 */
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using System.Windows;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class SelectUniverseFunction : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("SelectUniverseFunction");

            IFbParameterValueToken paramToken = context.EditToken.Parent as IFbParameterValueToken;

            paramToken.UniverseFunction = context.UserActionData.UniverseFunction;
            // None means a multi-value parameter without nested quotes; any other choice turns
            // multi-value off and nesting quotes on, and then the value is not selected here.
            paramToken.Parameter.IsSupportsMultiValue = paramToken.UniverseFunction == FbUniverseFunctionEnum.None;
            paramToken.Parameter.IsNestingQuotes = paramToken.UniverseFunction == FbUniverseFunctionEnum.None ? false : true;

            // universe and view need to wait until they are selected to actually change anything about the content
            if (paramToken.Parameter.IsSupportsMultiValue)
            {
                context.DoSelectToken(paramToken);
            }
        }
    }

}
