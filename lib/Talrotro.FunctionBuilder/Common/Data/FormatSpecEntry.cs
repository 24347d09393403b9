namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>A named format string, e.g. "#,##0.00".</summary>
    public class FormatSpecEntry
    {
        public string Name { get; set; }

        public string FormatString { get; set; }
    }
}
