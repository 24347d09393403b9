// Stands in for the data server's security search ("SecurityEntitySetProvider"): securities matching the typed text.
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Services.SetProvider;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>The securities whose key or name matches the typed text, best matches first.</summary>
    public class SecuritySearchService : FixedSetProviderService
    {
        protected override IEnumerable<KeyDescriptionTuple> CreateValues(string typedText)
        {
            return ServerData.Match(ServerData.Instance.Securities.Select(s => new KeyDescriptionTuple
            {
                Key = s.Key,
                Description = s.Name,
                Action = KeyDescriptionActionEnum.UseKey
            }), typedText);
        }
    }
}
