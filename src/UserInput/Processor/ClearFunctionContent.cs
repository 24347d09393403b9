/*
 * When an edit of a function name ends, either replaces a blank function sitting inside a
 * parameter value with a fresh value, or, if the name differs from the text saved in
 * EditCancellation, strips the function of everything except its function id tokens.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Linq;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ClearFunctionContent : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("ClearFunctionContent");
            // clear the content of a function if we move away from a name edit without completing a selection while a previous selection exists
            IFbFunctionIdToken fnIdToken = context.EditToken as IFbFunctionIdToken;
            if (fnIdToken != null)
            {
                IFbParameterValueToken fnParamToken = fnIdToken.SeekUp<IFbParameterValueToken>();
                if (string.IsNullOrWhiteSpace(fnIdToken.Text) && fnParamToken != null)
                {
                    // The parameter and function are set on the context first because
                    // Values.First() below reads context.ParameterToken, and the helper is handed
                    // this same context.
                    context.ParameterToken = fnParamToken.Parameter;
                    context.FunctionToken = fnParamToken.Parameter.Function;

                    // The old value is removed and detached, then the helper adds and selects a
                    // new one; the parameter's first value and that value's first part become the
                    // edit target.
                    fnParamToken.Parameter.Remove(fnParamToken);
                    fnParamToken.Parent = null;
                    Helper.AddAndSelectParameterValue(context);
                    fnParamToken = context.ParameterToken.Values.First();
                    context.DoEditToken(fnParamToken.ValueParts.First());
                }
                else if (context.FunctionToken != null)
                {
                    if (EditCancellation.Data != null) { 
                        if (!string.Equals(fnIdToken.Text, EditCancellation.Data.Text))
                        {
                            // E.g. a function holding its id plus two parameters keeps only the
                            // id; nothing is cleared when the text equals the saved text or no
                            // saved data exists.
                            context.FunctionToken.Except(context.FunctionToken.OfType<IFbFunctionIdToken>()).ForEach(t => context.FunctionToken.Remove(t));
                        }
                    }
                }
            }
        }
    }
}
