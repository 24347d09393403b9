using System;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Metadata.Data.Interfaces
{
    /// <summary>The values of one parameter of a function and the errors found on it.</summary>
    public interface IParameterData
    {
        Guid UniqueIdentifier { get; }

        List<ParameterValueData> Values { get; }

        List<MetadataError> Errors { get; }
    }
}
