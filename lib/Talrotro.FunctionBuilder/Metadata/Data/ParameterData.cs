/*
 * One parameter's values, copied by the constructor into a new list, with the errors that
 * GetFunctionErrors clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Data
{
    public class ParameterData : IParameterData
    {
        public ParameterData(IEnumerable<ParameterValueData> values)
        {
            // ToList throws on a null sequence.
            Values = values.ToList();
        }

        public Guid UniqueIdentifier { get; set; }

        public List<ParameterValueData> Values { get; }

        public List<MetadataError> Errors { get; } = new List<MetadataError>();
    }
}
