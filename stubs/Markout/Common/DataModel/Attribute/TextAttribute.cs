// Stands in for Markout's text attributes (Markout.Common.DataModel.Attribute).
namespace Markout.Common.DataModel.Attribute
{
    /// <summary>
    /// A formatting attribute of a run, from a tag `{Name}` or `{Name:Parameter}`:
    /// `{b}` bold, `{color:FFDC6707}` or `{color:Red}` the text colour.
    /// </summary>
    public class TextAttribute
    {
        public TextAttribute(string name, string parameter)
        {
            Name = name;
            Parameter = parameter;
        }

        public string Name { get; }

        public string Parameter { get; }
    }
}
