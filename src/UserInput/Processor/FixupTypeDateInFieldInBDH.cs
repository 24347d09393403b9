/*
 * Catches a date typed as the last entry of a BDH call's Fields parameter and moves it to the
 * StartDate parameter. Ids are compared case-insensitively, and the date check uses
 * DateTime.TryParse. After the move, the StartDate value is selected and put into edit, and the
 * stray Fields entry is removed.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class FixupTypeDateInFieldInBDH : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("FixupTypeDateInFieldInBDH");

            // The function token is inferred first because the BDH check reads it.
            context.InferFunctionToken();
            if( context.FunctionToken != null && "BDH".Equals(context.FunctionToken.FunctionId, StringComparison.InvariantCultureIgnoreCase) )
            {
                if (context.EditToken != null)
                {
                    var exitParameterValueToken = context.EditToken.SeekUp<IFbParameterValueToken>();
                    DateTime parsedDateParameter;
                    // Example: editing the final Fields entry to 1/2/2013 passes when that text
                    // parses as a date in the current culture. An earlier entry, or a plain field
                    // name, fails and nothing changes.
                    if (exitParameterValueToken != null && 
                            "Fields".Equals(exitParameterValueToken.Parameter.ParameterId, StringComparison.InvariantCultureIgnoreCase) &&
                            exitParameterValueToken.Parameter.Values.Last() == exitParameterValueToken && 
                            DateTime.TryParse(context.EditToken.Text, out parsedDateParameter ) )
                    {
                        // trying to edit the last field entry
                        var dateParameterToken = context.FunctionToken.Parameters.FirstOrDefault( p=>"StartDate".Equals(p.ParameterId, StringComparison.InvariantCultureIgnoreCase));
                        // Without a StartDate parameter, the date stays in Fields.
                        if( dateParameterToken != null)
                        {
                            // found date in the fields entry, edit actual start date entry instead
                            dateParameterToken.SetStringValue(context.EditToken.Text);
                            context.DoSelectToken( dateParameterToken);
                            context.DoEditToken( dateParameterToken.Values.First().ValueParts.First());

                            exitParameterValueToken.Parameter.Remove(exitParameterValueToken);
                        }
                    }
                }
            }
        }
    }
}
