using System;

namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>A parameter value's text sent to the host to resolve, and the value it resolved to.</summary>
    public class ExternalValue
    {
        public Guid UniqueIdentifier { get; set; }

        public string TextValue { get; set; }

        public bool IsValueLiteral { get; set; }

        public string ResolvedValue { get; set; }
    }
}
