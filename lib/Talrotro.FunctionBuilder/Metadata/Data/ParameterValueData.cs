using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Model.Parsers.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Data
{
    /// <summary>One value of a parameter; ExternalValue holds what a reference resolved to.</summary>
    public class ParameterValueData : IParameterValueData
    {
        public Guid UniqueIdentifier { get; set; }

        public string StringValue { get; set; }

        public bool IsValueLiteral { get; set; }

        public List<string> ExternalValue { get; } = new List<string>();
    }
}
