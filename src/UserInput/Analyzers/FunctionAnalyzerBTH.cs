/*
 * Gives the intraday mode for the function with id BTH: every token passed in, whatever its
 * content, is reported as an intraday-related function.
 */
using Talrotro.FunctionBuilder.Model.Analyzers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Analyzers
{
    public class FunctionAnalyzerBTH : IFbFunctionAnalyzer
    {
        public const string FunctionId = "BTH";
        public FbIntradayModeEnum GetIntradayMode(IFbFunctionToken functionToken)
        {
            return FbIntradayModeEnum.IntradayRelatedFunction;
        }
    }
}
