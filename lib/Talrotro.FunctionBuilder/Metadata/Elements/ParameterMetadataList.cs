using System.Collections.Generic;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements
{
    /// <summary>The parameters of a function, in order.</summary>
    public class ParameterMetadataList : List<IParameterMetadata>
    {
        /// <summary>The parameter after the given one; null for the last one or one not in the list.</summary>
        public IParameterMetadata FollowingItem(IParameterMetadata parameterMetadata)
        {
            int index = IndexOf(parameterMetadata);
            return index >= 0 && index < Count - 1 ? this[index + 1] : null;
        }
    }
}
