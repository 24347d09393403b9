/*
 * Exposes three TokenDisplayModeEnum members as static fields of the same names, reachable through
 * this class.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public static class TokenDisplayMode
    {
        public static TokenDisplayModeEnum ShowFormula = TokenDisplayModeEnum.ShowFormula;
        public static TokenDisplayModeEnum ExternalValue = TokenDisplayModeEnum.ExternalValue;
        public static TokenDisplayModeEnum All = TokenDisplayModeEnum.All;
    }
}
