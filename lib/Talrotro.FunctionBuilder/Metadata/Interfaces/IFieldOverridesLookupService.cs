using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    /// <summary>Tells which of the fields take overrides for a security.</summary>
    public interface IFieldOverridesLookupService
    {
        IEnumerable<string> GetFieldsThatCanHaveOverrides(string[] fields, string securityString);
    }
}
