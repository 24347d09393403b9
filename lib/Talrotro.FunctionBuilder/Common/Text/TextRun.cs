using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrotro.FunctionBuilder.Common.Text
{
    /// <summary>A piece of prompt or hint text with its decorations, link and colours.</summary>
    public class TextRun
    {
        public string Text { get; set; }

        public TextDecorationEnum Decorations { get; set; }

        /// <summary>Where a run decorated as <see cref="TextDecorationEnum.Hyperlink"/> leads; without one it is not a link.</summary>
        public Uri NavigateUri { get; set; }

        public TextColorSchemeEnum TextColorScheme { get; set; }

        /// <summary>True when both lists hold runs with the same text, decorations, link and colours, in the same order.</summary>
        public static bool Equals(IEnumerable<TextRun> runs, IEnumerable<TextRun> otherRuns)
        {
            if (runs == null || otherRuns == null)
            {
                return ReferenceEquals(runs, otherRuns);
            }
            return runs.SequenceEqual(otherRuns, RunComparer.Instance);
        }

        private class RunComparer : IEqualityComparer<TextRun>
        {
            public static readonly RunComparer Instance = new RunComparer();

            public bool Equals(TextRun x, TextRun y)
            {
                return ReferenceEquals(x, y)
                    || x != null && y != null && x.Text == y.Text && x.Decorations == y.Decorations
                       && x.NavigateUri == y.NavigateUri && x.TextColorScheme == y.TextColorScheme;
            }

            public int GetHashCode(TextRun run)
            {
                return run?.Text?.GetHashCode() ?? 0;
            }
        }
    }
}
