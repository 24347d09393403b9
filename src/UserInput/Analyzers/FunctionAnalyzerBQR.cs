/*
 * Gives the intraday mode for the function with id BQR: every token passed in, whatever its
 * content, is reported as an intraday-related function.
 */
using Talrotro.FunctionBuilder.Model.Analyzers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Analyzers
{
    public class FunctionAnalyzerBQR : IFbFunctionAnalyzer
    {
        public const string FunctionId = "BQR";
        public FbIntradayModeEnum GetIntradayMode(IFbFunctionToken functionToken)
        {
            return FbIntradayModeEnum.IntradayRelatedFunction;
        }
    }
}
