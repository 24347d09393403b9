/*
 * The change a RecipeElement makes; Delete, value zero, is the default.
 */
namespace Talrotro.FunctionBuilder.Common.Data.Recipe
{
    public enum RecipeVerb
    {
        Delete,
        Set,
        SetFunction
    }
}
