/*
 * Resets the parameter type of an optional parameter to Unspecified once its edited text is empty
 * or whitespace. Mandatory parameters and parameters that are already Unspecified are left as they
 * are.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class EditOptionalParameterId : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EditOptionalParameterId");

            // A token with any visible text keeps its parameter type.
            if( context.EditToken != null && string.IsNullOrWhiteSpace(context.EditToken.Text) )
            {
                var parameterToken = context.EditToken.SeekUp<IFbParameterToken>();
                if (parameterToken != null && !parameterToken.IsMandatory && parameterToken.ParameterType != FbParameterTypeEnum.Unspecified)
                {
                    parameterToken.ParameterType = FbParameterTypeEnum.Unspecified;
                }
            }
        }
    }
}
