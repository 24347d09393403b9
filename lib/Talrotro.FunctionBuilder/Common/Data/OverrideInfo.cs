namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>An override id and its value, each with whether it is written as a quoted literal.</summary>
    public class OverrideInfo
    {
        public string OverrideId { get; set; }

        public bool IsOverrideIdLiteral { get; set; }

        public string OverrideValue { get; set; }

        public bool IsOverrideValueLiteral { get; set; }
    }
}
