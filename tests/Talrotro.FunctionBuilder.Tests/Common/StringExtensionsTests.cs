using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Common
{
    public class StringExtensionsTests
    {
        [Fact]
        public void UnescapeTurnsWrittenUnicodeEscapesIntoCharacters()
        {
            Assert.Equal("Use \u2193 or \u2191 to move. Press {key}<Tab>{0}.", "Use \\u2193 or \\u2191 to move. Press {key}<Tab>{0}.".Unescape());
        }

        /// <summary>
        /// Each case traces the caret. In "ab" followed by a line break and "cd", a caret of 4 sits
        /// after both break characters, so it drops by two to 2. A caret of 1 comes before the
        /// break and stays 1.
        /// </summary>
        [Theory]
        [InlineData("ab\r\ncd", 4, "abcd", 2)]   // caret after the break
        [InlineData("ab\r\ncd", 3, "abcd", 2)]   // caret inside the break
        [InlineData("ab\r\ncd", 1, "abcd", 1)]   // caret before the break
        [InlineData("\tab\n", 4, "ab", 2)]       // caret at the end
        public void RemoveControlCharactersKeepsTheCaretBetweenTheSameCharacters(string text, int caret, string expectedText, int expectedCaret)
        {
            Assert.Equal(expectedText, text.RemoveControlCharacters(ref caret));
            Assert.Equal(expectedCaret, caret);
        }
    }
}
