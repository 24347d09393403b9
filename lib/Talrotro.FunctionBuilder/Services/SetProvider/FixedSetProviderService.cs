using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Services.SetProvider
{
    /// <summary>A set of values worked out here, without a server: the result is complete when begun.</summary>
    public abstract class FixedSetProviderService : IStandardSetProviderAsyncService
    {
        public IAsyncResult BeginGetValuesOfSet(IFunctionData functionData, object state)
        {
            return GenericAsyncResult<List<KeyDescriptionTuple>>.CreateImmediateResult(state, CreateValues(functionData?.CurrentParameterValue).ToList());
        }

        public IEnumerable<KeyDescriptionTuple> EndGetValuesOfSet(IAsyncResult asyncResult)
        {
            return ((GenericAsyncResult<List<KeyDescriptionTuple>>)asyncResult).Result;
        }

        /// <summary>The values for the text being typed.</summary>
        protected abstract IEnumerable<KeyDescriptionTuple> CreateValues(string typedText);
    }
}
