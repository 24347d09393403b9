using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Talrotro.FunctionBuilder.Common.Helpers;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.SetProvider
{
    /// <summary>
    /// The typed security completed with each market sector ("IBM US" gives "IBM US Govt" ... "IBM US
    /// Curncy"), replacing a sector it already ends with; nothing for a blank text.
    /// </summary>
    public class SecurityMarketSectorService : FixedSetProviderService
    {
        protected override IEnumerable<KeyDescriptionTuple> CreateValues(string typedText)
        {
            for (var key = Key.F2; key <= Key.F11; key++)
            {
                if (YellowKeyHelper.AppendYellowKey(key, typedText, out var security))
                {
                    yield return new KeyDescriptionTuple { Key = security, Description = security.Split(' ').Last(), Action = KeyDescriptionActionEnum.UseKey };
                }
            }
        }
    }
}
