// Stands in for Markout's external tag resolver (Markout.Input.Interfaces.IExternalTagResolver).
using Markout.Common.DataModel.Attribute;

namespace Markout.Input.Interfaces
{
    public interface IExternalTagResolver
    {
        /// <summary>The text that replaces the external tag.</summary>
        string Resolve(TextAttributeExternal textAttributeExternal);
    }
}
