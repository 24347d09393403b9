using System;

namespace Talrotro.FunctionBuilder.Metadata.Enumerations
{
    [Flags]
    public enum BbFunctionFlagsEnum
    {
        None = 0,
        /// <summary>Values of a multi-value parameter are written separated by "|".</summary>
        SP = 1
    }
}
