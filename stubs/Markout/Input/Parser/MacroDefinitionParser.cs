// Stands in for Markout's macro file reader (Markout.Input.Parser.MacroDefinitionParser).
using System;
using System.Collections.Generic;

namespace Markout.Input.Parser
{
    public class MacroDefinitionParser
    {
        /// <summary>
        /// One macro a line, `name=replacement` (e.g. `term={b}{color:FF006400}`); blank lines,
        /// lines starting with `#` and lines without `=` are skipped; a later line wins.
        /// </summary>
        public Dictionary<string, string> ParseMacroDefinitionsFromText(string markoutMacroDefinitionText)
        {
            var macros = new Dictionary<string, string>();
            foreach (var line in markoutMacroDefinitionText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = line.IndexOf('=');
                if (equals > 0 && !line.TrimStart().StartsWith("#"))
                {
                    macros[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return macros;
        }
    }
}
