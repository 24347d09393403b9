// Stands in for the data server's look-up of which fields take overrides for a security.
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>The fields that take overrides and whose overrides apply to the security's market sector.</summary>
    public class FieldOverridesLookupService : IFieldOverridesLookupService
    {
        public IEnumerable<string> GetFieldsThatCanHaveOverrides(string[] fields, string securityString)
        {
            var data = ServerData.Instance;
            var sector = data.GetSector(securityString);
            return fields.Where(mnemonic =>
            {
                var field = data.FindField(mnemonic);
                return field != null && field.Overrides.Any() && (!field.Sectors.Any() || field.Sectors.Contains(sector, ServerData.IgnoreCase));
            }).ToList();
        }
    }
}
