using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    #region ParserParameterValue

    /// <summary>
    /// Helper class - possible value for a given parameter
    /// </summary>
    public class ParserParameterValue
    {
        public ParserParameterValue()
        {
            // Starts empty so that callers can add overrides without a null check.
            Overrides = new List<ParserParameterOverride>();
        }

        /// <summary>
        /// The parameter StringValue
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Any Overrides for the given value
        /// </summary>
        public IList<ParserParameterOverride> Overrides { get; set; }
    }

    #endregion
}
