/*
 * Parts token view model for a function, exposing its id token and parameter tokens read-only,
 * plus a settable overloaded id and flags.
 */
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IFbFunctionTokenViewModel : IFbPartsTokenViewModel
    {
        IFbFunctionIdTokenViewModel FunctionIdToken { get; }

        string OverloadedFunctionId { get; set; }

        BbFunctionFlagsEnum BbFunctionFlags { get; set; }

        IEnumerable<IFbParameterTokenViewModel> ParameterTokens { get; }
    }
}
