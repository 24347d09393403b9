// Stands in for the data server's field search ("OverridableFieldMnemonics"): fields matching the typed text.
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Services.SetProvider;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>The fields whose mnemonic or description matches the typed text, with their type and whether they take overrides.</summary>
    public class FieldSearchService : FixedSetProviderService
    {
        protected override IEnumerable<KeyDescriptionTuple> CreateValues(string typedText)
        {
            return ServerData.Match(ServerData.Instance.Fields.Select(f => new KeyDescriptionTuple
            {
                Key = f.Mnemonic,
                Description = f.Description,
                FieldDataType = f.Type,
                CanHaveOverrides = f.Overrides.Any(),
                Action = KeyDescriptionActionEnum.UseKey
            }), typedText);
        }
    }
}
