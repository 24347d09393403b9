/*
 * Holds a static lookup table that maps each literal token value to the text shown for it.
 */
using System.Collections.Generic;
using System.Globalization;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Data
{
    public class LiteralTokenStringDefinitions
    {
        /// <summary>
        /// Comma takes the current culture's list separator, read once when the static field is
        /// initialized, so a later culture change is not picked up. Both quote kinds map to the
        /// same double-quote character.
        /// </summary>
        public static Dictionary<FbLiteralTokenValueEnum, string> LiteralTokenStrings = new Dictionary<FbLiteralTokenValueEnum, string> {
            {FbLiteralTokenValueEnum.Undefined, "N/A"},
            {FbLiteralTokenValueEnum.LParen, "("},
            {FbLiteralTokenValueEnum.RParen, ")"},
            {FbLiteralTokenValueEnum.LCurly, "{"},
            {FbLiteralTokenValueEnum.RCurly, "}"},
            {FbLiteralTokenValueEnum.LQuote, @"""" },
            {FbLiteralTokenValueEnum.RQuote, @"""" },
            {FbLiteralTokenValueEnum.Comma, CultureInfo.CurrentCulture.TextInfo.ListSeparator},
            {FbLiteralTokenValueEnum.Divider, @"|"},
        };
    }
}
