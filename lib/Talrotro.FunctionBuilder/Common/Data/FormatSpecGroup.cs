/*
 * One named group of format entries, its list initially empty.
 */
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Common.Data
{
    public class FormatSpecGroup
    {
        public string Name { get; set; }

        public List<FormatSpecEntry> Entries { get; set; } = new List<FormatSpecEntry>();
    }
}
