using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>
    /// The value formats offered for a field, by group, read with XmlSerializer from Content/FormatSpec.xml:
    /// <c>&lt;FormatSpec&gt;&lt;Groups&gt;&lt;FormatSpecGroup&gt;&lt;Name/&gt;&lt;Entries&gt;&lt;FormatSpecEntry&gt;&lt;Name/&gt;&lt;FormatString/&gt;…</c>
    /// </summary>
    public class FormatSpec
    {
        public List<FormatSpecGroup> Groups { get; set; } = new List<FormatSpecGroup>();
    }
}
