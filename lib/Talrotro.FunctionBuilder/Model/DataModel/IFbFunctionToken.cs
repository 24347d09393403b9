using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Metadata.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// A function call: its id token, then its parameters, then its blobs (plus punctuation).
    /// </summary>
    public interface IFbFunctionToken : IFbPartsToken<IFbToken>
    {
        IFbFunctionIdToken FunctionIdToken { get; }

        /// <summary>The text of the function id token.</summary>
        string FunctionId { get; set; }

        /// <summary>The id whose metadata applies when FunctionId was switched to the overloaded one.</summary>
        string OverloadedFunctionId { get; set; }

        string OverloadedFunctionIdOrFunctionId { get; }

        BbFunctionFlagsEnum BbFunctionFlags { get; set; }

        bool IsOrContainsSelection { get; set; }

        /// <summary>Setting replaces all parameters; they go straight after the function id.</summary>
        IEnumerable<IFbParameterToken> Parameters { get; set; }

        /// <summary>Setting replaces all blobs; they go last.</summary>
        List<IFbBlobToken> Blobs { get; set; }

        void BuildParentHierarchy(IFbTokenHierarchy tokenHierarchy);

        IFbParameterToken CreateParameterToken();

        /// <summary>Inserts after the last parameter, or before the unassigned placeholder.</summary>
        void InsertNewParameter(IFbParameterToken parameterToken);

        /// <summary>Inserts at a position among the parameters.</summary>
        void InsertParameterAtIndex(IFbParameterToken parameterToken, int insertIndex);

        /// <summary>Empty mandatory parameters show their prompt.</summary>
        void SetShowParameterPrompts();

        /// <summary>Sets, adds or (for a blank value) removes override parameters.</summary>
        void UpdateOverrides(IEnumerable<OverrideInfo> overrides);
    }
}
