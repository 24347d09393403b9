/*
 * Splits an operand's text into values. Each value has an optional Id before '=' and an optional
 * bracketed list of qualifiers, and each qualifier has optional values. A ParserStringBuffer holds
 * the text and a read index that every Get method advances, so the methods only work in the
 * nesting order that Parse starts. Delimiter characters are instance state: Initialize may switch
 * the separator to '|', and InitBracketChars picks '(' and ')' for BQL.
 */
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talrotro.FunctionBuilder.UI.Parser
{
	public class BrabelorOperandParser
	{
		/// <summary>
		/// These are not readonly because InitBracketChars and Initialize overwrite them per
		/// operand. The delimiter strings below are rebuilt on every read, so they follow the
		/// change.
		/// </summary>
		private char OPEN_BRACKET_CHAR = '[';
		private char CLOSE_BRACKET_CHAR = ']';
		private char SEPARATOR_CHAR = ',';
		private string SEPARATOR_STRING { get { return new string( new char[] { SEPARATOR_CHAR } ); } }
		private string OPEN_DELIMITERS { get { return OPEN_BRACKET_CHAR.ToString() + SEPARATOR_STRING; } }
		private string CLOSE_DELIMITERS { get { return CLOSE_BRACKET_CHAR.ToString() + SEPARATOR_STRING; } }

		private string FunctionId { get; }

		public BrabelorOperandParser( string functionId = null )
		{
			this.FunctionId = functionId;
		}

		private ParserStringBuffer _buffer = new ParserStringBuffer();

		public void Initialize( string s )
		{
			_buffer.Initialize( s );

			// The name is matched ignoring case. Once switched, the separator stays '|' for the
			// rest of this parser instance.
			if ( string.Equals( FunctionId, "BSRCH", StringComparison.InvariantCultureIgnoreCase ) )
			{
				SEPARATOR_CHAR = '|';
			}
		}

		public void Parse( TalrotroOperand operand )
		{
			//If it's an array literal like {1,2,3}
			//Then we need to apply ParseSingleValueOperand() to each array element
			if ( operand.IsArray )
			{
				ParseArrayOperand( operand );
				return;
			}

			ParseSingleValueOperand( operand );
		}

		private void ParseSingleValueOperand( TalrotroOperand operand )
		{
			// Surrounding quotes are stripped and recorded on the operand, so "A,B" parses the
			// same as A,B but with IsQuoted set.
			var operandValue = operand.Text.Trim();
			if ( operandValue.StartsWith( "\"" ) && operandValue.EndsWith( "\"" ) )
			{
				operand.IsQuoted = true;
				operandValue = operandValue.Substring( 1, operandValue.Length - 2 );
			}

			Initialize( operandValue );
			InitBracketChars( operand );

			operand.Values = GetOperandValues();
		}

		private void InitBracketChars( TalrotroOperand operand )
		{
			var excelFunc = operand.Parent as Function;
			// This match is case-sensitive, unlike the BSRCH check in Initialize.
			var isBql = excelFunc != null && excelFunc.Name == "BQL";

			if ( isBql )
			{
				OPEN_BRACKET_CHAR = '(';
				CLOSE_BRACKET_CHAR = ')';
			}
			else
			{
				OPEN_BRACKET_CHAR = '[';
				CLOSE_BRACKET_CHAR = ']';
			}
		}

		private void ParseArrayOperand( TalrotroOperand operand )
		{
			InitBracketChars( operand );

			var operandValues = new List<OperandValue>();
			operand.Vector.ForEach( isov =>
			{
				var operandValue = isov.Text;
				if ( operandValue.StartsWith( "\"" ) && operandValue.EndsWith( "\"" ) )
				{
					operand.IsQuoted = true;
					operandValue = operandValue.Substring( 1, operandValue.Length - 2 );
				}

				// Any quoted element marks the whole operand as quoted.
				if ( isov.IsQuoted ) { operand.IsQuoted = true; }

				// All elements share one buffer, and Initialize resets its text and index for each
				// element.
				Initialize( operandValue );
				var ilov = GetOperandValues();
				// An element that yields no values, such as text starting with the separator, is
				// dropped. An element that yields more than one, such as a,b inside one element,
				// throws with the index where reading stopped.
				if ( ilov.Count == 1 )
					operandValues.Add( ilov[ 0 ] );
				else if ( ilov.Count > 1 )
					throw new BrabelorOperandParserException( "An element of an array operand has multiple values", _buffer.GetIndex() );
			} );
			operand.Values = operandValues;
		}

		//This method parses operand values of multiple values with comma (,) separators
		// AND
		//Multiple vector input with vertical bar (|) separators. Example 
		//	=BQL("SPLC US Equity | BE100 Index","px_last")
		public IList<OperandValue> GetOperandValues()
		{
			var operandValues = new List<OperandValue>();

			//EAT UP WHITE SPACE
			_buffer.EatWhitespace();

			//IF THE INITIAL BUFFER IS END OF FILE (i.e. INPUT EMPTY STRING) THEN
			//ADD EMPTY OPERAND VALUE WITH EMPTY STRING
			if ( _buffer.IsEof )
			{
				// Empty or all-whitespace input still yields one value with empty text, so callers
				// get one value rather than none.
				operandValues.Add( new OperandValue()
				{
					Text = string.Empty,
					ValueText = string.Empty
				} );
			}

			while ( !_buffer.IsEof )
			{
				_buffer.EatWhitespace();
				if ( _buffer.IsCharEat( SEPARATOR_CHAR ) )
				{
					//A SEPARATOR BEFORE ANY VALUE (e.g. FUNCTION(,)) ENDS THE SEQUENCE
					return operandValues;
				}

				// Reads value after value while each one is followed by the separator. A value not
				// followed by one ends this inner loop, and the outer loop resumes at whatever
				// character stopped it.
				while ( !_buffer.IsEof )
				{
					operandValues.Add( GetOperandValueAndId() );
					_buffer.EatWhitespace();

					if ( !_buffer.IsCharEat( SEPARATOR_CHAR ) )
					{
						break;
					}
				}
			}

			return operandValues;
		}


		public OperandValue GetOperandValueAndId()
		{
			_buffer.EatWhitespace();
			var startIndex = _buffer.GetIndex();
			// For px=PX_LAST the read stops at '=' and gives Id "px". For AAPL US[CURR=USD] it
			// stops at '[', no '=' follows, so the buffer rewinds and the whole text is read as
			// the value.
			var s = _buffer.ReadTillDelim( "=" + OPEN_DELIMITERS );
			if ( _buffer.IsCharEat( '=' ) )
			{
				var opValue = GetOperandValue();
				opValue.Id = s;
				return opValue;
			}
			else
			{
				_buffer.StepBackTo( startIndex );   //Cancel the seek past the delimiter in ReadTillDelim()
				return GetOperandValue();
			}
		}


		public OperandValue GetOperandValue()
		{
			_buffer.EatWhitespace();
			var valueString = _buffer.ReadTillDelim( OPEN_DELIMITERS );
			// Tracing AAPL US[CURR=USD]: ValueText is "AAPL US", then the qualifier list consumes
			// [CURR=USD] including its closing bracket. The close-bracket eat below then finds the
			// end of the text and consumes nothing.
			if ( _buffer.PeekNextChar() == OPEN_BRACKET_CHAR )
			{
				var qualifiers = GetOperandValueQualifiers();
				_buffer.IsCharEat( CLOSE_BRACKET_CHAR );
				return new OperandValue()
				{
					ValueText = valueString,
					Qualifiers = qualifiers
				};
			}
			else
			{
				return new OperandValue()
				{
					ValueText = valueString
				};
			}
		}

		public List<OperandValueQualifier> GetOperandValueQualifiers()
		{
			var qualifiers = new List<OperandValueQualifier>();

			_buffer.EatWhitespace();
			if ( _buffer.IsCharEat( ',' ) ) return qualifiers;

			//At this point expecting a '['
			if ( !_buffer.IsCharEat( OPEN_BRACKET_CHAR ) )
				throw new BrabelorOperandParserException( "Expected '[' character", _buffer.GetIndex() );

			// Qualifiers are comma-separated, and the loop ends at the first qualifier not
			// followed by a comma.
			while ( !_buffer.IsEof )
			{
				qualifiers.Add( GetOperandValueQualifier() );
				_buffer.EatWhitespace();
				if ( _buffer.IsCharEat( ',' ) ) continue;
				break;
			}
			_buffer.EatWhitespace();

			//At this point expecting a ']'
			bool isBQL = OPEN_BRACKET_CHAR == '(';
			// With parentheses (BQL) a missing closing bracket is tolerated; with square brackets
			// it throws.
			if ( !_buffer.IsCharEat( CLOSE_BRACKET_CHAR ) && !isBQL )
				throw new BrabelorOperandParserException( "Expected ']' character", _buffer.GetIndex() );

			return qualifiers;
		}

		public OperandValueQualifier GetOperandValueQualifier()
		{
			_buffer.EatWhitespace();
			// The name ends at '=', a comma or the close bracket. Without '=' the qualifier has no
			// values, so [DIR] gives QualifierText "DIR" and an empty value list.
			var qualifierText = _buffer.ReadTillDelim( "=," + CLOSE_DELIMITERS );
			if ( _buffer.IsCharEat( '=' ) )
			{
				var qualifierValues = GetQualifierValues();
				return new OperandValueQualifier() { QualifierText = qualifierText, QualifierValues = qualifierValues };
			}
			else
			{
				return new OperandValueQualifier() { QualifierText = qualifierText };
			}
		}

		public List<string> GetQualifierValues()
		{
			var qualifierValues = new List<string>();

			_buffer.EatWhitespace();

			// A value list may be wrapped in the bracket characters, so ccy=[USD,EUR] gives two
			// values. Unwrapped, only one value is read, so in [ccy=USD,per=Q] the comma after USD
			// hands control back to the qualifier loop.
			bool inBrackets = _buffer.IsCharEat( OPEN_BRACKET_CHAR );

			while ( !_buffer.IsEof )
			{
				qualifierValues.Add( GetQualifierValue() );
				if ( inBrackets )
				{
					if ( _buffer.IsCharEat( ',' ) ) continue;
					else if ( _buffer.IsCharEat( CLOSE_BRACKET_CHAR ) ) { break; }
					else break;
				}
				else
					break;
			}
			return qualifierValues;
		}

		public string GetQualifierValue()
		{
			_buffer.EatWhitespace();
			return _buffer.ReadTillDelim( "," + CLOSE_DELIMITERS );
		}

	}


	public class FbExpressionParserException : System.Exception
	{
		public FbExpressionParserException() { }
		public FbExpressionParserException( string message ) : base( message ) { }
	}

	public class BrabelorOperandParserException : System.Exception
	{
		/// <summary>
		/// The message embeds the reason and the buffer index, for example "Parse error Expected
		/// '[' character at index 7".
		/// </summary>
		public BrabelorOperandParserException( string message, int index ) : base( string.Format( "Parse error {0} at index {1}", message, index ) ) { }
	}

	/// <summary>
	/// Forward cursor over one string, with a rewind through StepBackTo. Reads past the end return
	/// null instead of throwing.
	/// </summary>
	public class ParserStringBuffer
	{
		private string _string = string.Empty;

		private int _index = 0;

		public void Initialize( string s )
		{
			if ( s == null ) { throw new ArgumentNullException( "s" ); }

			_string = s;
			_index = 0;
		}

		public bool IsEof { get { return (_index >= _string.Length); } }

		public char? Peek
		{
			get
			{
				char? result = null;
				if ( !IsEof )
				{
					result = _string[ _index ];
				}
				return result;
			}
		}

		public int GetIndex() { return _index; }

		public char? PeekNextChar()
		{
			if ( IsEof ) { return null; }
			else { return _string[ _index ]; }
		}

		public char? ReadNextChar()
		{
			if ( IsEof )
				return null;
			else
				return _string[ _index++ ];
		}

		/// <summary>
		/// Consumes the character only on a match, so callers can test for optional punctuation
		/// without losing their position.
		/// </summary>
		public bool IsCharEat( char c )
		{
			char? next = PeekNextChar();
			if ( next == c )
			{
				ReadNextChar();
				return true;
			}
			return false;
		}

		public void EatWhitespace()
		{
			while ( !IsEof )
			{
				var peek = PeekNextChar();
				if ( peek != null && Char.IsWhiteSpace( peek.Value ) )
				{
					ReadNextChar();
					continue;
				}
				else break;
			}
		}

		/// <summary>
		/// Stops before the delimiter without consuming it. The returned text is trimmed, but the
		/// index has already moved past any trailing spaces.
		/// </summary>
		public string ReadTillDelim( string delims )
		{
			var sb = new StringBuilder();
			while ( !IsEof )
			{
				var next = PeekNextChar();
				if ( next == null || delims.Any( dc => dc == next.Value ) ) break;
				ReadNextChar();
				sb.Append( next.Value );
			}
			return sb.ToString().Trim();
		}

		public void StepBack()
		{
			if ( _index > 0 )
				_index--;
		}

		public void StepBackTo( int index )
		{
			// No range check is made here; GetOperandValueAndId only passes an index it got from
			// GetIndex.
			_index = index;
		}


	}
}
