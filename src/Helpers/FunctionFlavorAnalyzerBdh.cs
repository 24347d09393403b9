/*
 * Classifies a function by three of its parameters and returns a flavor enum value. The checks run
 * in a fixed order and the first match wins: an "IntrRw" value that parses as true gives
 * DefaultIntraday, then any non-blank "BarType" value gives DefaultIntradayPeriod, then a
 * "StartDate" value ending in 'A' or 'E' gives DefaultMonthlyYearly. If none of these match, it
 * returns DefaultNoSpecialization. For each parameter it finds the metadata by Id, ignoring case,
 * and uses that metadata object as the key to fetch the entered data.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public class FunctionFlavorAnalyzerBdh : IFunctionFlavorAnalyzer
    {
        public FunctionFlavorEnum GetFunctionFlavor(IFunctionMetadata functionMetadata, IFunctionData functionData)
        {
            #region look for 'IntrRw = True'

            // The metadata is looked up first because functionData.Parameters is keyed by the
            // metadata object, not by the Id string; if the function defines no such parameter,
            // this check is skipped.
            var parameterMetadata = functionMetadata.Parameters.FirstOrDefault(pmd =>
                string.Equals(pmd.Id, "IntrRw", StringComparison.InvariantCultureIgnoreCase));
            if (parameterMetadata != null)
            {
                IParameterData parameterData;
                if (functionData.Parameters.TryGetValue(parameterMetadata, out parameterData))
                {
                    // Only the first value of the parameter is examined and any further values are
                    // ignored.
                    var parameterValueData = parameterData.Values.FirstOrDefault();
                    if (parameterValueData != null && !parameterValueData.StringValue.IsNullOrWhiteSpace())
                    {
                        bool boolValue;
                        // bool.TryParse ignores case and surrounding whitespace, so "TRUE" or "
                        // true " match, while "1", "yes" or "False" do not and fall through to the
                        // BarType check.
                        if (bool.TryParse(parameterValueData.StringValue, out boolValue) && boolValue)
                            return FunctionFlavorEnum.DefaultIntraday;
                    }
                }
            }

            #endregion

            #region look for BarType parameter

            var intradayPeriodParameterMetadata = functionMetadata.Parameters.FirstOrDefault(pmd =>
                string.Equals(pmd.Id, "BarType", StringComparison.InvariantCultureIgnoreCase));
            if (intradayPeriodParameterMetadata != null)
            {
                IParameterData intradayPeriodParameterData;
                if (functionData.Parameters.TryGetValue(intradayPeriodParameterMetadata, out intradayPeriodParameterData))
                {
                    var intradayPeriodParameterValueData = intradayPeriodParameterData.Values.FirstOrDefault();
                    // The content of BarType is not inspected, so any non-blank text selects this
                    // flavor.
                    if (intradayPeriodParameterValueData != null && !intradayPeriodParameterValueData.StringValue.IsNullOrWhiteSpace())
                        return FunctionFlavorEnum.DefaultIntradayPeriod;
                }
            }

            #endregion

            #region look for monthly/yearly frequency: StartDate ending with 'A' or 'E'

            var periodParameterMetadata = functionMetadata.Parameters.FirstOrDefault(pmd =>
                string.Equals(pmd.Id, "StartDate", StringComparison.InvariantCultureIgnoreCase));
            if (periodParameterMetadata != null)
            {
                IParameterData periodParameterData;
                if (functionData.Parameters.TryGetValue(periodParameterMetadata, out periodParameterData) &&
                    periodParameterData.Values.Any())
                {
                    var periodParameterValueData = periodParameterData.Values.FirstOrDefault();
                    if (periodParameterValueData != null && !periodParameterValueData.StringValue.IsNullOrWhiteSpace())
                    {
                        // The suffix test ignores case, so a value ending in "a" or "e" also
                        // matches; any other ending leaves the flavor unspecialized.
                        if (periodParameterValueData.StringValue.EndsWith("A", StringComparison.InvariantCultureIgnoreCase)
                            || periodParameterValueData.StringValue.EndsWith("E", StringComparison.InvariantCultureIgnoreCase))
                            return FunctionFlavorEnum.DefaultMonthlyYearly;
                    }
                }
            }

            #endregion

            // Reached when a parameter is missing, has no value, or matches none of the checks
            // above.
            return FunctionFlavorEnum.DefaultNoSpecialization;
        }
    }
}
