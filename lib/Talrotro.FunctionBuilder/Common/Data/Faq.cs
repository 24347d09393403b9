using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>
    /// The FAQ shown in the help overlay, read with XmlSerializer from Content/Faq.xml:
    /// <c>&lt;Faq&gt;&lt;FaqGroups&gt;&lt;FaqGroup&gt;&lt;GroupName/&gt;&lt;FaqEntries&gt;&lt;FaqEntry&gt;&lt;FaqEntryId/&gt;&lt;Question/&gt;&lt;Answer/&gt;…</c>
    /// </summary>
    public class Faq
    {
        public List<FaqGroup> FaqGroups { get; set; } = new List<FaqGroup>();
    }
}
