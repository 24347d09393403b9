// Stands in for Markout's parsed text run (Markout.Common.DataModel.Elements.TextRun).
using System.Collections.Generic;
using Markout.Common.DataModel.Attribute;

namespace Markout.Common.DataModel.Elements
{
    /// <summary>A piece of text and the attributes open over it, outermost first.</summary>
    public class TextRun
    {
        public TextRun(string text, IReadOnlyList<TextAttribute> attributes)
        {
            Text = text;
            Attributes = attributes;
        }

        public string Text { get; }

        public IReadOnlyList<TextAttribute> Attributes { get; }
    }
}
