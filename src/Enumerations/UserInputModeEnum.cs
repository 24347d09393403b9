/*
 * Names the user-input editing modes, with Unknown at zero and separate from Uninitialized.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum UserInputModeEnum
    {
        Unknown,
        Uninitialized,
        EditTextBlock,
        EditFunctionId,
        EditSingleValueParameter,
        EditOptionalParameterId,
        EditOptionalParameterValue,
        EditMultiValueParameterValue,
        Any,
    }
}
