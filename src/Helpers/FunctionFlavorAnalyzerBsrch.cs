/*
 * Picks the flavor for this function from the first value of its "Domain" parameter. Three whole
 * values and two prefixes are recognised, all compared ignoring case. "COMDTY:NGFLOW",
 * "COMDTY:VESSEL" and "COMDTY:WEATHER" map to their own flavors, and values starting with "FI:" or
 * "LEAG:" map to FIBsrch and Leag. If there is no Domain parameter, no value, or no match, the
 * result is BsrchDefault.
 */
using System;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public class FunctionFlavorAnalyzerBsrch : IFunctionFlavorAnalyzer
    {
        public FunctionFlavorEnum GetFunctionFlavor(IFunctionMetadata functionMetadata, IFunctionData functionData)
        {
            #region manage special domains in Bsrch
            // if there is a parameter 'Domain', its value in the function data selects the flavor
            var parameterMetadata = functionMetadata.Parameters.FirstOrDefault(pmd => string.Equals(pmd.Id, "Domain", StringComparison.InvariantCultureIgnoreCase));
            IParameterData parameterData = null;
            // If the function defines no Domain parameter or the data has no entry for it, control
            // skips straight to BsrchDefault.
            if (parameterMetadata != null && functionData.Parameters.TryGetValue(parameterMetadata, out parameterData))
            {
                var parameterValueData = parameterData.Values.FirstOrDefault();
                if (parameterValueData != null && !parameterValueData.StringValue.IsNullOrWhiteSpace())
                {
                    // The whole value must match, so "COMDTY:NGFLOW2" or a value with extra spaces
                    // does not match here and ends at BsrchDefault.
                    if (string.Equals(parameterValueData.StringValue, "COMDTY:NGFLOW", StringComparison.InvariantCultureIgnoreCase))
                        return FunctionFlavorEnum.NGFLOWBsrch;
                    if (string.Equals(parameterValueData.StringValue, "COMDTY:VESSEL", StringComparison.InvariantCultureIgnoreCase))
                        return FunctionFlavorEnum.VSLTRXBsrch;
                    if (string.Equals(parameterValueData.StringValue, "COMDTY:WEATHER", StringComparison.InvariantCultureIgnoreCase))
                        return FunctionFlavorEnum.WEATHERBsrch;
                    // This is a prefix test, so "fi:" followed by any text matches, whatever case
                    // is used.
                    if (parameterValueData.StringValue.StartsWith("FI:", StringComparison.InvariantCultureIgnoreCase))
                        return FunctionFlavorEnum.FIBsrch;
                    if (parameterValueData.StringValue.StartsWith("LEAG:", StringComparison.InvariantCultureIgnoreCase))
                        return FunctionFlavorEnum.Leag;
                }
            }
            #endregion
            // This is the fallback for every Domain value not recognised above.
            return FunctionFlavorEnum.BsrchDefault;
        }
    }
}
