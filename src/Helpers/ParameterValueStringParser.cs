/*
 * Splits parameter text that is read through one shared StringStepbackBuffer. Parse reads
 * comma-separated values, each of which may carry a bracketed override list. ParseOverrides reads
 * comma-separated name=value entries, and SplitQuotedAndDelimited collects double-quoted runs.
 * Every public method re-initializes the buffer, so one instance cannot run two parses at once. A
 * bracket group inside an entry is copied through whole, so its commas do not split the entry.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class ParameterValueStringParser
    {
        private StringStepbackBuffer _buffer = new StringStepbackBuffer();

        public IEnumerable<string> SplitQuotedAndDelimited(string s)
        {
            var strings = new List<string>();
            _buffer.Initialize(s);
            while (!_buffer.IsEof)
            {
                // A null result means no further opening quote was found, so nothing is added.
                var splitString = GetQuotedString();
                if (splitString != null)
                {
                    strings.Add(splitString);
                }
            }

            return strings.AsEnumerable();
        }

        public IEnumerable<ParserParameterValue> Parse(string parameterValueString)
        {
            _buffer.Initialize(parameterValueString);

            var values = new List<ParserParameterValue>();
            // The do-while runs at least once, so "" yields one empty value. "a,,b" yields "a", ""
            // and "b". A trailing comma ends the input and adds no empty value.
            do
            {
                string overrideContentString;
                var valueString = GetNextParameterValueString(out overrideContentString);
                if (valueString != null)
                {
                    values.Add(new ParserParameterValue
                    {
                        Value = valueString.Trim(),
                        Overrides = GetOverrides(overrideContentString).ToList()
                    });
                }
            } while (!_buffer.IsEof);

            return values.AsEnumerable();
        }

        public IEnumerable<ParserParameterOverride> ParseOverrides(string overrideContentString)
        {
            _buffer.Initialize(overrideContentString);
            var values = new List<ParserParameterOverride>();
            do
            {
                var overrideString = GetNextOverrideString();

                if (!string.IsNullOrWhiteSpace(overrideString))
                {
                    values.Add(GetOverride(overrideString));
                }
            } while (!_buffer.IsEof);

            return values.AsEnumerable();
        }

        public IEnumerable<ParserParameterOverride> ParseVariables(string variablesString)
        {
            variablesString = variablesString.Trim();

            // One outer pair of brackets is stripped, so "[a=1, b]" is read as "a=1, b".
            if (variablesString.StartsWith("[") && variablesString.EndsWith("]"))
            {
                variablesString = variablesString.Substring(1, variablesString.Length - 2).Trim();
            }

            _buffer.Initialize(variablesString);
            return GetOverrides(variablesString);
        }

        private string GetNextOverrideString()
        {
            var s = new StringBuilder();
            while (true)
            {
                var c = _buffer.GetNextChar();
                // A bracket group is copied whole, so "x=[a,b],y" gives the entries "x=[a,b]" and
                // "y".
                if (c == '[')
                {
                    s.Append(GetNestedBracketString());
                }
                else if (c == null || c == ',')
                {
                    return s.ToString().Trim();
                }
                else
                {
                    s.Append(c);
                }
            }
        }
        private IEnumerable<ParserParameterOverride> GetOverrides(string overrideContentString)
        {
            if (overrideContentString != null)
            {
                // A separate parser is used because ParseOverrides re-initializes its buffer,
                // which would reset the outer scan's position.
                var parser = new ParameterValueStringParser();
                return parser.ParseOverrides(overrideContentString);
            }

            return new ParserParameterOverride[0];
        }

        private ParserParameterOverride GetOverride(string overrideString)
        {
            ParserParameterOverride newOverride = null;
            overrideString = overrideString.Trim();

            // The entry "b" gives id "b" with an empty value. Splitting on every '=' means "a=b=c"
            // keeps only "b" as the value. A blank name, as in "=x", leaves the result null.
            if (overrideString.Length > 0)
            {
                if (overrideString.Contains('='))
                {
                    var nameAndValue = overrideString.Split(new[] { '=' });
                    if (nameAndValue.Length != 0 && !string.IsNullOrWhiteSpace(nameAndValue[0]))
                    {
                        newOverride = new ParserParameterOverride
                        {
                            OverrideId = nameAndValue[0].Trim(),
                            OverrideValue = nameAndValue.Length > 1 ? nameAndValue[1].Trim() : string.Empty
                        };
                    }
                }
                else
                {
                    newOverride = new ParserParameterOverride { OverrideId = overrideString, OverrideValue = string.Empty };
                }
            }

            return newOverride;
        }

        private string GetNextParameterValueString(out string overrideContentString)
        {
            overrideContentString = null;
            var valueString = new StringBuilder();
            while (true)
            {
                var c = _buffer.GetNextChar();
                // Example: "x[a=1,b], y" gives the value "x" with overrides a=1 and b, then the
                // value "y". Text after ']' still joins the value. A second bracket group in the
                // same value replaces the first.
                if (c == '[')
                {
                    overrideContentString = GetOverridesString();
                }
                else if (c == null || c == ',')
                {
                    return valueString.ToString().Trim();
                }
                else
                {
                    valueString.Append(c);
                }
            }
        }

        private string GetOverridesString()
        {
            var s = new StringBuilder();
            while (true)
            {
                var c = _buffer.GetNextChar();
                // The closing ']' ends the group and is not copied. Reaching the end first returns
                // whatever was read.
                if (c == null || c == ']')
                {
                    return s.ToString();
                }
                else if (c == '[')
                {
                    s.Append(GetNestedBracketString());
                }
                else
                {
                    s.Append(c);
                }
            }
        }

        private string GetNestedBracketString()
        {
            // The group is copied with both brackets and stops at the first ']', so only one level
            // is matched.
            var s = new StringBuilder("[");
            char? c;
            do
            {
                c = _buffer.GetNextChar();
                if (c != null)
                {
                    s.Append(c);
                }
            } while (c != null && c != ']');

            return s.ToString();
        }

        private string GetQuotedString()
        {
            var result = new StringBuilder();

            // Everything before the opening quote is skipped.
            while (!_buffer.IsEof)
            {
                var nextChar = _buffer.GetNextChar();
                if (nextChar != null && nextChar.Value == '\"')
                {
                    break;
                }
            }

            // An opening quote that is the last character, or no quote at all, yields null.
            if (_buffer.IsEof)
            {
                return null;
            }

            // An unclosed quote takes the rest of the input as its content.
            while (!_buffer.IsEof)
            {
                var nextChar = _buffer.GetNextChar();
                if (nextChar != null)
                {
                    if (nextChar.Value == '\"')
                    {
                        break;
                    }
                    result.Append(nextChar.Value);
                }
            }

            return result.ToString().Trim();
        }
    }
}
