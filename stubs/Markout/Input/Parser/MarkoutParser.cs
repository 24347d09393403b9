// Stands in for Markout's markup parser (Markout.Input.Parser.MarkoutParser).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Markout.Common.DataModel.Attribute;
using Markout.Common.DataModel.Elements;
using Markout.Input.Interfaces;

namespace Markout.Input.Parser
{
    /// <summary>
    /// Turns markup into text runs. `{b}`, `{color:C}` and `{anchor:Action}` open an attribute;
    /// `{/name}` closes the last one opened by that name; `{0}` closes all; `{macro}` opens what
    /// the macro's text opens (`{/macro}` closes it); `{Tag:Parameter}`, where Tag has an external
    /// tag resolver, inserts the resolver's text. Any other braces are text.
    /// </summary>
    public class MarkoutParser
    {
        private static readonly Regex TagPattern = new Regex(@"\{(/?)([A-Za-z0-9]+)(?::([^{}]*))?\}");

        public Dictionary<string, string> Macros { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, IExternalTagResolver> ExternalTagResolvers { get; set; } = new Dictionary<string, IExternalTagResolver>();

        public IEnumerable<TextRun> Parse(string text)
        {
            var runs = new List<TextRun>();
            Parse(text ?? string.Empty, runs, new List<OpenTag>(), null, null, new HashSet<string>());
            return runs;
        }

        /// <param name="macro">The outermost macro being expanded (null at top level) and its opening.</param>
        private void Parse(string text, List<TextRun> runs, List<OpenTag> open, string macro, object macroOpening, HashSet<string> expanding)
        {
            var position = 0;
            foreach (Match tag in TagPattern.Matches(text))
            {
                AddRun(text.Substring(position, tag.Index - position), runs, open);
                position = tag.Index + tag.Length;
                if (!ApplyTag(tag.Groups[1].Value == "/", tag.Groups[2].Value, tag.Groups[3].Success ? tag.Groups[3].Value : null,
                        runs, open, macro, macroOpening, expanding))
                {
                    AddRun(tag.Value, runs, open);
                }
            }
            AddRun(text.Substring(position), runs, open);
        }

        private bool ApplyTag(bool isClosing, string name, string parameter, List<TextRun> runs, List<OpenTag> open,
            string macro, object macroOpening, HashSet<string> expanding)
        {
            if (isClosing)
            {
                var last = open.LastOrDefault(o => o.Opener == name);
                if (parameter == null && last != null)
                {
                    open.RemoveAll(o => o.Opening == last.Opening);
                }
                return parameter == null && last != null;
            }
            if (name == "0" && parameter == null)
            {
                open.Clear();
                return true;
            }
            if (parameter == null && Macros.TryGetValue(name, out var macroText) && expanding.Add(name))
            {
                Parse(macroText, runs, open, macro ?? name, macroOpening ?? new object(), expanding);
                expanding.Remove(name);
                return true;
            }
            if (parameter != null && ExternalTagResolvers.TryGetValue(name, out var resolver))
            {
                AddRun(resolver.Resolve(new TextAttributeExternal(name, parameter)), runs, open);
                return true;
            }
            var attribute = name == "b" && parameter == null ? new TextAttribute(name, null)
                : name == "color" && !string.IsNullOrEmpty(parameter) ? new TextAttribute(name, parameter)
                : name == "anchor" && !string.IsNullOrEmpty(parameter) ? new TextAttributeAnchor(parameter)
                : null;
            if (attribute != null)
            {
                open.Add(new OpenTag { Attribute = attribute, Opener = macro ?? name, Opening = macroOpening ?? new object() });
            }
            return attribute != null;
        }

        private static void AddRun(string text, List<TextRun> runs, List<OpenTag> open)
        {
            if (!string.IsNullOrEmpty(text))
            {
                runs.Add(new TextRun(text, open.Select(o => o.Attribute).ToList()));
            }
        }

        /// <summary>An open attribute, the tag or macro name that opened it, and that opening.</summary>
        private class OpenTag
        {
            public TextAttribute Attribute;
            public string Opener;
            public object Opening;
        }
    }
}
