using System.Collections.Generic;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Data;

namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>Resolves parameter values through the host; the results carry <see cref="ExternalValue.ResolvedValue"/>.</summary>
    public interface IExternalValueService
    {
        Task<IEnumerable<ExternalValue>> GetExternalValueAsync(IEnumerable<ExternalValue> evs);
    }
}
