/*
 * One group of the FAQ: its heading name and entries, initially empty.
 */
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Common.Data
{
    public class FaqGroup
    {
        public string GroupName { get; set; }

        public List<FaqEntry> FaqEntries { get; set; } = new List<FaqEntry>();
    }
}
