// Stands in for Markout's anchor attribute (Markout.Common.DataModel.Attribute.TextAttributeAnchor).
namespace Markout.Common.DataModel.Attribute
{
    /// <summary>`{anchor:Action}text{/anchor}`: a link that calls the renderer's anchor action named Parameter with its text.</summary>
    public class TextAttributeAnchor : TextAttribute
    {
        public TextAttributeAnchor(string action) : base("anchor", action)
        {
        }
    }
}
