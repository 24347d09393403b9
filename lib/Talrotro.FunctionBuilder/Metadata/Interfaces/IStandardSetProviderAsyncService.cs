using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    /// <summary>
    /// A named set of values for a parameter (securities, fields, overrides, ...), asked for in the
    /// Begin/End pattern. The typed text is the function data's CurrentParameterValue.
    /// </summary>
    public interface IStandardSetProviderAsyncService
    {
        IAsyncResult BeginGetValuesOfSet(IFunctionData functionData, object state);

        IEnumerable<KeyDescriptionTuple> EndGetValuesOfSet(IAsyncResult asyncResult);
    }
}
