// Stands in for Markout's WPF renderer (Markout.Output.Inlines.MarkoutRenderer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using Markout.Common.DataModel.Attribute;
using Markout.Common.DataModel.Elements;

namespace Markout.Output.Inlines
{
    /// <summary>
    /// Makes WPF inlines of text runs: a Run, in a Bold when bold, coloured by the innermost colour;
    /// consecutive runs of one anchor go into one Hyperlink whose click calls the anchor's action.
    /// </summary>
    public class MarkoutRenderer
    {
        private static readonly Regex HexColor = new Regex("^([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$");

        public IEnumerable<Inline> Render(IEnumerable<TextRun> runs, Dictionary<string, Action<TextAttributeAnchor, string>> anchorActions)
        {
            var inlines = new List<Inline>();
            TextAttributeAnchor currentAnchor = null;
            Hyperlink link = null;
            StringBuilder linkText = null;
            foreach (var run in runs)
            {
                var inline = RenderRun(run);
                var anchor = run.Attributes.OfType<TextAttributeAnchor>().LastOrDefault();
                if (anchor == null)
                {
                    inlines.Add(inline);
                }
                else
                {
                    if (anchor != currentAnchor)
                    {
                        link = CreateLink(anchor, linkText = new StringBuilder(), anchorActions);
                        inlines.Add(link);
                    }
                    link.Inlines.Add(inline);
                    linkText.Append(run.Text);
                }
                currentAnchor = anchor;
            }
            return inlines;
        }

        private static Inline RenderRun(TextRun run)
        {
            Inline inline = new Run(run.Text);
            if (run.Attributes.Any(a => a.Name == "b"))
            {
                inline = new Bold(inline);
            }
            var color = run.Attributes.LastOrDefault(a => a.Name == "color");
            if (color != null)
            {
                var value = HexColor.IsMatch(color.Parameter) ? "#" + color.Parameter : color.Parameter;
                inline.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
            }
            return inline;
        }

        private static Hyperlink CreateLink(TextAttributeAnchor anchor, StringBuilder linkText, Dictionary<string, Action<TextAttributeAnchor, string>> anchorActions)
        {
            var link = new Hyperlink();
            if (anchorActions != null && anchorActions.TryGetValue(anchor.Parameter, out var action))
            {
                link.Click += (sender, args) => action(anchor, linkText.ToString());
            }
            return link;
        }
    }
}
