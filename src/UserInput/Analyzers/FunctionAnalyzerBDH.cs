/*
 * Decides the intraday mode of a BDH call from which parameter ids are present, comparing them
 * while ignoring case.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Model.Analyzers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Analyzers
{
    public class FunctionAnalyzerBDH : IFbFunctionAnalyzer
    {
        public const string FunctionId = "BDH";

        public FbIntradayModeEnum GetIntradayMode(IFbFunctionToken functionToken)
        {
            // Bar parameters take precedence, so a call with both BarSize and IntrRw is Bars. A
            // call with no bar parameter and no IntrRw falls back to Tick.
            if ( functionToken.Parameters.Any( p => string.Equals( p.ParameterId, "BarSize", StringComparison.InvariantCultureIgnoreCase ) ) ||
                 functionToken.Parameters.Any( p => string.Equals( p.ParameterId, "BarType", StringComparison.InvariantCultureIgnoreCase ) ) )
            {
                return FbIntradayModeEnum.Bars;
            }
            else if ( functionToken.Parameters.Any( p => string.Equals( p.ParameterId, "IntrRw", StringComparison.InvariantCultureIgnoreCase ) ) )
            {
                return FbIntradayModeEnum.Event;
            }
            return FbIntradayModeEnum.Tick;
        }

    }
}
