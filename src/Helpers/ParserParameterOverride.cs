namespace Talrotro.FunctionBuilder.UI.Helpers
{
    #region ParserParameterOverride

    /// <summary>
    /// Helper class - overrides for a parameter value
    /// </summary>
    public class ParserParameterOverride
    {
        public ParserParameterOverride()
        {
        }

        /// <summary>
        /// The Override ParameterName
        /// </summary>
        public string OverrideId { get; set; }

        /// <summary>
        /// The Override ParameterValue
        /// </summary>
        public string OverrideValue { get; set; }
    }

    #endregion
}
