/*
 * Token expansion states; Unexpanded is the only member and the default.
 */
namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum FbTokenExpansionStateEnum
    {
        Unexpanded
    }
}
