using System;

namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>A question and its answer (Markout text); the id names the entry in usage metering.</summary>
    public class FaqEntry
    {
        public Guid FaqEntryId { get; set; }

        public string Question { get; set; }

        public string Answer { get; set; }
    }
}
