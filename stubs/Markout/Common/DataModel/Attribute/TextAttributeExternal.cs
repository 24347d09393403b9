// Stands in for Markout's external tag (Markout.Common.DataModel.Attribute.TextAttributeExternal).
namespace Markout.Common.DataModel.Attribute
{
    /// <summary>`{Tag:Parameter}` where Tag names an external tag resolver; the resolver's text replaces it.</summary>
    public class TextAttributeExternal : TextAttribute
    {
        public TextAttributeExternal(string tag, string parameter) : base(tag, parameter)
        {
        }
    }
}
