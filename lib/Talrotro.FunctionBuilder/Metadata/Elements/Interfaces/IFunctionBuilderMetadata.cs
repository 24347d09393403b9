using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;

namespace Talrotro.FunctionBuilder.Metadata.Elements.Interfaces
{
    /// <summary>
    /// The functions the builder knows. Ids are matched without regard to case. With useCache a
    /// parameter is looked up in the index made at the first such look-up, otherwise in the current
    /// list, which a dynamic parameter service may have grown since.
    /// </summary>
    public interface IFunctionBuilderMetadata
    {
        IEnumerable<IFunctionMetadata> Functions { get; }

        bool TryGetFunctionMetadata(string functionId, out IFunctionMetadata functionMetadata, bool useCache = false);

        /// <summary>False when either is unknown; functionMetadata is still set when only the parameter is.</summary>
        bool TryGetMetadata(string functionId, string parameterId, out IFunctionMetadata functionMetadata, out IParameterMetadata parameterMetadata, bool useCache = false);

        /// <summary>The functions passing the filter whose id starts with the text, then those that contain it.</summary>
        IEnumerable<KeyDescriptionTuple> GetFunctionListDisplayValues(string text, Func<IFunctionMetadata, bool> filter);

        /// <summary>Fills the errors of the function data and of its parameters.</summary>
        void GetFunctionErrors(string functionId, FunctionData functionData);

        /// <summary>The base function of this one and every function overloading that base.</summary>
        IEnumerable<IFunctionMetadata> GetOverloadSet(IFunctionMetadata functionMetadata);
    }
}
