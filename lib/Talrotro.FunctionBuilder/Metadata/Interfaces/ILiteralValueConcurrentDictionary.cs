using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    /// <summary>The host's named values (named ranges, bookmarks): name to the text it stands for.</summary>
    public interface ILiteralValueConcurrentDictionary
    {
        ICollection<string> Keys { get; }

        string this[string key] { get; }

        bool ContainsKey(string key);
    }
}
