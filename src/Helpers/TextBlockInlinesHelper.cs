/*
 * Rebuilds a TextBlock's inlines from a sequence of TextRun chunks. Each run is wrapped in Bold,
 * Underline and Hyperlink elements according to its decoration flags, then given a foreground and
 * background pair looked up by its color scheme. The two-argument overload sends hyperlink clicks
 * to Process.Start, while the three-argument overload takes the click handler from the caller.
 */
using Talrotro.FunctionBuilder.Common.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
	public static class TextBlockInlinesHelper
	{
        private class ColorScheme
		{
			public Brush Foreground { get; set; }
			public Brush Background { get; set; }
		};


		/// <summary>
		/// A scheme missing from this table leaves the inline's colors unset, so it inherits them
		/// from the TextBlock.
		/// </summary>
		private static Dictionary<TextColorSchemeEnum, ColorScheme> ColorSchemes = new Dictionary<TextColorSchemeEnum, ColorScheme>
		{
			{
				TextColorSchemeEnum.Default,
				new ColorScheme {
					Foreground = new SolidColorBrush(Colors.Black),
					Background = new SolidColorBrush(Colors.Transparent)
				}
			},
			{
				TextColorSchemeEnum.RevalidateRequired,
				new ColorScheme {
					Foreground = new SolidColorBrush(Colors.Maroon),
					Background = new SolidColorBrush(Colors.Transparent)
				}
			}
		};


		public static void SetTextFromChunks(TextBlock textBlock, IEnumerable<TextRun> runs) {
            // Hyperlink clicks in this overload open the link with the default handler.
            SetTextFromChunks(textBlock, runs, (href) => { System.Diagnostics.Process.Start(href); });
		}


		public static void SetTextFromChunks(TextBlock textBlock, IEnumerable<TextRun> runs, System.Action<string> hyperlinkAction) {
            // Existing inlines are discarded first, so each call replaces the content rather than
            // appending to it.
            textBlock.Inlines.Clear();

            var inlineList = new List<Inline>();

			foreach (var textRun in runs) {
				Inline inline = new Run(textRun.Text);

				// The wrapping order puts Bold innermost and Hyperlink outermost; for example, a
				// run flagged Bold and Hyperlink becomes Hyperlink(Bold(Run)).
				if ((textRun.Decorations & TextDecorationEnum.Bold) != 0) {
					inline = new Bold(inline);
				}

				if ((textRun.Decorations & TextDecorationEnum.Underline) != 0) {
					inline = new Underline(inline);
				}

				// A run with the Hyperlink flag but a null NavigateUri stays as plain styled text.
				if ((textRun.Decorations & TextDecorationEnum.Hyperlink) != 0 && textRun.NavigateUri != null) {
					inline = new Hyperlink(inline);
                    // The URI string is captured per run, so each click handler gets its own link.
                    string uri = textRun.NavigateUri.ToString();
					((Hyperlink)inline).Click += (sender, args) => {
                        hyperlinkAction(uri);
                    };
				}

				if (ColorSchemes.TryGetValue(textRun.TextColorScheme, out ColorScheme colorScheme)) {
					inline.Foreground = colorScheme.Foreground;
					inline.Background = colorScheme.Background;
				}
					
				inlineList.Add(inline);
			}

			textBlock.Inlines.AddRange(inlineList);
		}


	}
}
