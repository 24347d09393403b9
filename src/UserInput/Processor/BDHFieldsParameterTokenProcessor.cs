using System;
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Moves a date typed as a trailing Fields entry into an empty, non-literal StartDate value.
    /// </summary>
    public class BDHFieldsParameterTokenProcessor : BaseUserActionProcessor
    {
        public override void UpdateContext( IUserActionContext context )
        {
            LogAndDebugWrite( "BDHFieldsParameterTokenProcessor" );

            // Needs more than two values: the last one is blank and the one before it holds the
            // candidate date, so at least two real field entries plus the trailing blank must be
            // present.
            if( context.FunctionToken != null && context.EditToken == null && context.ParameterToken != null && 
                    "Fields" == context.ParameterToken.ParameterId && 
                    context.ParameterToken.Values.Count() > 2 && 
                    string.IsNullOrWhiteSpace(context.ParameterToken.Values.Last().GetStringValue()) )
            {
                var bdhFieldsParameterToken = context.ParameterToken;
                var bdhStartDateParameterToken = context.FunctionToken.Parameters.FirstOrDefault(p => "StartDate" == p.ParameterId);
                // Reverse().Skip(1).First() takes the value before the trailing blank; with values
                // a, b, 1/2/2013 and a blank, this gives 1/2/2013.
                var penultimate = context.ParameterToken.Values.Reverse().Skip(1).First().GetStringValue();
                DateTime penultimateAsDate;
                // Parsing uses the current culture, so the same text can be a date on one machine
                // and not on another.
                if( bdhStartDateParameterToken != null && 
                        bdhStartDateParameterToken.Values.Any() && 
                        !bdhStartDateParameterToken.Values.First().IsValueLiteral && 
                        !string.IsNullOrWhiteSpace(penultimate) && 
                        DateTime.TryParse(penultimate, out penultimateAsDate) && 
                        string.IsNullOrWhiteSpace( bdhStartDateParameterToken.Values.First().GetStringValue() ) )
                {
                    // we delete the last value because its only item is whitespace, which we don't want anyway
                    bdhFieldsParameterToken.RemoveContentlessValues();
                    // After the contentless values are removed, the last value is the date entry
                    // itself, and this call removes it.
                    bdhFieldsParameterToken.Remove(bdhFieldsParameterToken.Values.Last());

                    // we copy the string value from fields to the start date parameter
                    // this will be a date like 1/2/2013 (or whatever culture requires)
                    bdhStartDateParameterToken.Values.First().SetStringValue(penultimate);

                    // we may have a EndDate following, but there may also be a criteria hence we can not rely on order.
                    var bdhEndDateParameterToken = context.FunctionToken.Parameters.FirstOrDefault(p => "EndDate" == p.ParameterId);
                    // Selects EndDate when there is one, and otherwise StartDate; the parameters'
                    // order is not relied on.
                    context.DoSelectToken( bdhEndDateParameterToken ?? (IFbToken) bdhStartDateParameterToken  );
                    context.IsVmUpdateRequired = true; // need to update code and tokens
                }
            }
        }
    }
}
