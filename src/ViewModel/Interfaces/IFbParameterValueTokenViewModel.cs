using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    /// <summary>
    /// Value token; its Parts can hold nested content, such as a function.
    /// </summary>
    public interface IFbParameterValueTokenViewModel : IFbPartsTokenViewModel 
    {
        /// <summary>
        /// True when the value was typed and not picked.
        /// </summary>
        bool IsValueLiteral { get; set; }

        /// <summary>
        /// True when the token holds a placeholder and not a real value.
        /// </summary>
        bool IsPlaceholderValue { get; set; }

        /// <summary>
        /// Value passed in from outside through SetExternalValues.
        /// </summary>
        string ExternalValue { get; set; }

        /// <summary>
        /// True when ExternalValue was set.
        /// </summary>
        bool HasExternalValue { get; set; }

        /// <summary>
        /// Format used to show the value.
        /// </summary>
        string FormatString { get; set; }

        FieldDataTypeEnum FieldDataType { get; set; }           // if 'Unknown', accept any literal or futher autocomplete generically. Otherwise validate literals against type spec.

        /// <summary>
        /// Whether the prompt is shown in place of an empty value.
        /// </summary>
        bool DoShowPrompt { get; set; }

        FbUniverseFunctionEnum UniverseFunction { get; set; }    // initialized by seting the hander 
    }
}
