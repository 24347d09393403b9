/*
 * Kinds of meaning a parameter can carry; Security is the only one.
 */
namespace Talrotro.FunctionBuilder.Metadata.Enumerations
{
    public enum ParameterSemanticsEnum
    {
        Security
    }
}
