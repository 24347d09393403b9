/*
 * Turns a tree of function-builder tokens into expression text by double dispatch: each token
 * calls back the matching Receive overload, and every overload appends to one shared
 * StringBuilder. A function token writes its id and an opening parenthesis, then its mandatory
 * parameters, then its optional parameters in two groups (non-literal and literal), then its blob
 * tokens, then the closing parenthesis. Optional parameters are shaped by the save format read
 * from preferences (1 list, 2, 3, 4 Excel pairs), which is forced to 1 for some functions. A
 * function token also loads its metadata into a field that later picks the multi-value separator,
 * so that token must be dispatched before its values.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Talrotro.FunctionBuilder.Common.Enumerations;
	using Talrotro.FunctionBuilder.Common.Exceptions;
	using Talrotro.FunctionBuilder.Common.ExtensionMethods;
	using Talrotro.FunctionBuilder.Model.DataModel;
	using Talrotro.FunctionBuilder.Metadata.Enumerations;
	using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
	using Talrotro.FunctionBuilder.Services.Preferences;
	using Unity;

	public class ExpressionFormatter : IExpressionFormatter, IFbTokenDispatchee<StringBuilder>
	{
		[Dependency]
		public IPreferencesService PreferencesService { get; set; }

		[Dependency]
		public IModelMetadataHelper MetadataHelper { get; set; }

		/// <summary>
		/// Returns the token as an Excel expression. i.e.
		/// The string will be prefixed with an equals sign.
		/// </summary>
		public string FormatAsExcelExpression(IFbTokenHierarchy token)
		{
			// Seeding the builder with '=' leaves the rest of the walk the same as Format, e.g. a
			// function F with one literal mandatory value 1 gives =F(1).
			var result = new StringBuilder("=");

			token.Dispatch(this, result);

			return result.ToString();
		}

		public string Format(IFbTokenHierarchy token)
		{
			var result = new StringBuilder();

			token.Dispatch(this, result);

			return result.ToString();
		}

		public void Receive(IFbTokenHierarchy token, StringBuilder b)
		{
			// Children are appended in enumeration order with no separator between them.
			token.ToList().ForEach(t => t.Dispatch(this, b));
		}

		public void Receive(IFbFunctionToken token, StringBuilder b)
		{
			// Reset current metadata for new function.
			_currentFunctionMetadata = null;
			if (MetadataHelper != null) // this is not setup in console commands
			{
				MetadataHelper.Metadata.TryGetFunctionMetadata(token.FunctionId, out _currentFunctionMetadata, false);
			}

			b.AppendFormat("{0}(", token.FunctionId);

			b.AppendItemsDelimited(token.Parameters.Where(p => p.IsMandatory),
					  GetListSeparatorAndSpace(),
					  (sb, t) => t.Dispatch(this, sb));

			// Blobs must come after the parameters because ProcessBlobs checks whether the builder
			// still ends with "(" to decide on a leading separator.
			ProcessOptionalParameters(token, b);

			ProcessBlobs(token, b);

			b.Append(")");
		}

		/// <summary>
		/// The id is already written from token.FunctionId, so the id token itself adds nothing.
		/// </summary>
		public void Receive(IFbFunctionIdToken token, StringBuilder b)
		{ }

		public void Receive(IFbParameterToken token, StringBuilder b)
		{
			// Values are joined with the multi-value separator, and only a multi-value parameter
			// is wrapped in one pair of quotes, e.g. "A, B", or "A|B" when the function has the SP
			// flag; single values quote themselves in the value-token overload.
			if (token.IsMandatory)
			{
				if (token.IsMultiValueParameter)
				{
					b.Append("\"");
				}
				b.AppendItemsDelimited(token.Values,
							  GetMvpListSeparatorAndSpace(),
							  (sb, t) => t.Dispatch(this, sb));

				if (token.IsMultiValueParameter)
				{
					b.Append("\"");
				}
			}
			else
			{
				// Only the first value decides the branch, and a parameter with no values counts
				// as non-literal.
				var valueP = token.Values.FirstOrDefault();
				if (valueP?.IsValueLiteral != true)
				{
					var saveFormat = GetSaveFormat(token);
					switch (saveFormat)
					{
						case 1: // List format
							b.Append('"');
							// For example, this gives "Sort=Asc", "Flag" for a no-value parameter,
							// or "Cols=A, B" built from raw string values.
							if (token.IsMultiValueParameter)
							{
								b.AppendFormat("{0}={1}", BalanceQuotes(token.ParameterId), GetValuesAsCommaDelimitedString(token));
							}
							else if (token.IsSupportsNoValue)
							{
								b.AppendFormat("{0}", BalanceQuotes(token.ParameterId));
							}
							else
							{
								b.AppendFormat("{0}={1}", BalanceQuotes(token.ParameterId), BalanceQuotes(valueP?.GetStringValue() ?? string.Empty));
							}
							b.Append('"');
							break;
						case 2: // Matle format
							// If any parameter of the function, mandatory ones included, is an
							// optional no-value parameter, then every parameter must be one;
							// otherwise the exception records 2 as the selected format.
							var f = token.Function;
							if (f.Parameters.Any(p => !p.IsMandatory && p.IsSupportsNoValue))
							{
								if (!(f.Parameters.All(p => !p.IsMandatory && p.IsSupportsNoValue)))
								{
									var ex = new FormatExpressionFailedException("Can't output function in format #2 for function that mixes value and no-value parameters."); ex.CurrentlySelectedFormatNumber = 2; throw ex;
								}
							}
							if (token.IsSupportsNoValue)
							{
								b.AppendFormat("{0}", BalanceQuotes(token.ParameterId));
							}
							else
							{
								b.AppendFormat("{0}={1}", BalanceQuotes(token.ParameterId), BalanceQuotes(valueP?.GetStringValue() ?? string.Empty));
							}
							break;
						case 3: // Matle format
								// This should never happen because User isn't allowed to save in Matle format
							throw new System.ApplicationException(string.Format("Can't output function in format #3 for parameter {0}", token.ParameterId));
						default:
						case 4: // Excel format
							// Any unknown format number also lands here, giving for example
							// "Sort", "Asc" or "Cols", "A, B".
							if (token.IsMultiValueParameter) // Is MVP - don't check IsSupportsNoValue
							{
								// List token produces "ID","AA BB CC"
								b.AppendFormat("\"{0}\"{1} {2}", BalanceQuotes(token.ParameterId), GetListSeparator(), GetValuesAsExcelArray(token));
							}
							else if (token.IsSupportsNoValue)
							{
								b.AppendFormat("\"{0}\"", BalanceQuotes(token.ParameterId));
							}
							else
							{
								b.AppendFormat("\"{0}\"{1} \"{2}\"", BalanceQuotes(token.ParameterId), GetListSeparator(), BalanceQuotes(valueP?.GetStringValue() ?? string.Empty));
							}
							break;
					}
				}
				else
				{
					var saveFormat = GetSaveFormat(token);
					// A literal first value is accepted only in format 4, where the id is written
					// unquoted, e.g. Date, A2. Because GetSaveFormat returns 1 for BFx-prefixed
					// functions or those without an id, those functions reach this exception.
					if (saveFormat != 4)
					{
						var ex = 
							new FormatExpressionFailedException(
								string.Format("Can't output function in format #1, #2,or #3 for parameter {0}", token.ParameterId));
						ex.CurrentlySelectedFormatNumber = saveFormat;
						throw ex;
					}

					if (token.IsSupportsNoValue)
					{
						b.AppendFormat("{0}", BalanceQuotes(token.ParameterId));
					}
					else
					{
						b.AppendFormat("{0}{1} {2}", BalanceQuotes(token.ParameterId), GetListSeparator(), BalanceQuotes(valueP.GetStringValue()));
					}
				}
			}
		}


		private string GetValuesAsExcelArray(IFbParameterToken token)
		{
			var s = new StringBuilder();

			// A null token gives an empty string. Values are dispatched, and multi-value values
			// are not quoted one by one, so only the whole list gets a single pair of quotes.
			if (token != null)
			{
				s.Append("\"");
				s.AppendItemsDelimited(token.Values,
							  GetMvpListSeparatorAndSpace(),
							  (sb, t) => t.Dispatch(this, sb));
				s.Append("\"");
			}
			return s.ToString();
		}


		private string GetValuesAsCommaDelimitedString(IFbParameterToken token)
		{
			var s = new StringBuilder();
			if (token != null)
			{
				// Produces AA,BB,CC
				s.AppendItemsDelimited(token.Values,
							  GetMvpListSeparatorAndSpace(),
							  (sb, t) => sb.Append(t.GetStringValue()));
			}
			return s.ToString();

		}


		public void Receive(IFbParameterValueToken token, StringBuilder b)
		{
			// Balancing happens before any quoting, e.g. ab"c becomes ab"c" and is then written as
			// "ab"c"".
			var t = BalanceQuotes(token.GetStringValue());

			// MVP values are not quoted individually.
			if (!token.Parameter.IsMultiValueParameter && !token.IsValueLiteral)
			{
				b.AppendFormat("\"{0}\"", t);
			}
			else
			{
				b.Append(t);
			}
		}

		public void Receive(IFbBlobToken token, StringBuilder b)
		{
			// Unlike value tokens, blob text is not quote-balanced.
			if (!token.IsValueLiteral)
			{
				b.AppendFormat("\"{0}\"", token.Text);
			}
			else
			{
				b.Append(token.Text);
			}
		}

		public void Receive(IFbTextToken token, StringBuilder b)
		{
			// Text is quote-balanced but never wrapped in quotes.
			b.Append(BalanceQuotes(token.Text));
		}

		/// <summary>
		/// Token kinds with no specific overload add nothing.
		/// </summary>
		public void Receive(IFbToken token, StringBuilder b)
		{ }

		private int GetSaveFormat(IFbParameterToken parameterToken)
		{
			if (parameterToken == null)
			{
				return 1;
			}
			var saveFormat = PreferencesService.Preferences.SaveFormat;
			// A preference other than 1 is replaced by 1 when the owning function is missing, has
			// no id, or has an id starting with BFx in any letter case; e.g. preference 4 with id
			// bfxRate gives 1.
			if (saveFormat != 1)
			{
				var function = parameterToken.Function;
				if (function == null ||
						  function.FunctionId == null ||
						  function.FunctionId.StartsWith("BFx", System.StringComparison.InvariantCultureIgnoreCase))
				{
					saveFormat = 1;
				}
			}
			return saveFormat;
		}

		private void ProcessOptionalParameters(IFbFunctionToken token, StringBuilder b)
		{
			// For BMATRIX only UserDefinedVariable optionals, which go into the variables block,
			// and VariableName optionals are written; optional parameters of any other type are
			// left out.
			if (string.Equals(@"BMATRIX", token.FunctionId, System.StringComparison.InvariantCultureIgnoreCase))
			{
				// BMATRIX requires any supplied optional parameter values to be unquoted
				// and the variable name (VN or UDV) must be quoted.
				// so handle the optional params first..
				var overriddenParameters = token.Parameters
						  .Where(p => !p.IsMandatory && p.ParameterType == FbParameterTypeEnum.UserDefinedVariable)
						  .ToList();

				if (overriddenParameters.Count > 0)
				{
					ProcessBMatrixOverrides(overriddenParameters, b);
				}

				var vnOnly = token.Parameters
						  .Where(p => !p.IsMandatory && p.ParameterType == FbParameterTypeEnum.VariableName)
						  .ToList();

				ProcessOptionalParameters(vnOnly, b);
				return;
			}

			// process optional parameters...
			var parameters = token.Parameters.Where(
								p => !p.IsMandatory && !string.IsNullOrWhiteSpace(p.ParameterId)).ToList();
			ProcessOptionalParameters(parameters, b);
		}

		private void ProcessOptionalParameters(IEnumerable<IFbParameterToken> parameters, StringBuilder b)
		{
			// Mandatory and unassigned parameters are skipped. Parameters whose id and first value
			// are both non-literal form the first group; a literal id or a literal first value
			// puts a parameter in the second group. Each group that is not empty is preceded by ",
			// ".
			var allParameters = parameters.ToList();
			// List format supports no-value token
			var noValueTokens = allParameters.Where(p => !p.IsMandatory && !p.IsUnassigned && !p.ParameterIdToken.IsValueLiteral && (p.Values.FirstOrDefault() == null || !p.Values.First().IsValueLiteral)).ToList();

			if (noValueTokens.Count > 0)
			{
				b.Append(GetListSeparatorAndSpace());

				// The format for the whole group is taken from its first token only.
				var saveFormat = GetSaveFormat(noValueTokens.First());
				switch (saveFormat)
				{
					case 1: // List format
						// Each dispatched parameter quotes itself, giving "A=1", "B=2".
						b.AppendItemsDelimited(noValueTokens,
								  GetListSeparatorAndSpace(),
								  (sb, t) => t.Dispatch(this, sb));
						break;

					case 2: // Matle format
						// Parameters write no quotes of their own in format 2, so the whole group
						// shares one pair: "A=1, B=2".
						b.Append('"');
						b.AppendItemsDelimited(noValueTokens,
								  GetListSeparatorAndSpace(),
								  (sb, t) => t.Dispatch(this, sb));
						b.Append('"');
						break;

					case 3: // Excel function format, '&' delimited pairs
						if (noValueTokens.Any(p => p.IsSupportsNoValue))
						{
							if (!(noValueTokens.All(p => p.IsSupportsNoValue)))
							{
								var ex = new FormatExpressionFailedException("Can't output function in format #3 for function that mixes value and no-value parameters."); ex.CurrentlySelectedFormatNumber = 3; throw ex;
							}
						}
						// Ids A, B with values 1, 2 give "A, B", "1, 2", with values written raw
						// and unbalanced.
						b.Append('"');
						b.AppendItemsDelimited(noValueTokens,
								  GetListSeparatorAndSpace(),
								  (sb, t) => sb.Append(t.ParameterId));
						b.AppendFormat("\"{0} \"", GetListSeparator());
						b.AppendItemsDelimited(noValueTokens,
								  GetListSeparatorAndSpace(),
								  (sb, t) =>
								  {
									  var v = t.Values.FirstOrDefault();
									  if (v != null)
									  {
										  b.Append(v.GetStringValue());
									  }
								  });
						b.Append('"');
						break;

					default:
					case 4: // Excel function format '&' delimited pairs.
						// For example, this gives "A", "1", "B", "2".
						b.AppendItemsDelimited(noValueTokens,
								  GetListSeparatorAndSpace(),
								  (sb, t) => t.Dispatch(this, sb));
						break;
				}

			}

			// This group is written inline and never dispatched, so the save format does not
			// apply. For example, id Date with literal value A2 gives "Date", A2.
			var noLiteralTokens = allParameters.Where(p => !p.IsMandatory && !p.IsUnassigned && (p.ParameterIdToken.IsValueLiteral || (p.Values.FirstOrDefault() != null && p.Values.First().IsValueLiteral))).ToList();

			if (noLiteralTokens.Count > 0)
			{
				b.Append(GetListSeparatorAndSpace());

				// Values which aren't literals or null (i.e. they are blobs) only support List format
				// so need all options to support both pairs.
				// This will not allow for switching formats without user reviiew.

				#region non-literal-pairs
				b.AppendItemsDelimited(noLiteralTokens,
						  GetListSeparatorAndSpace(),
						  (sb, t) =>
						  {
							  sb.AppendFormat("{0}{1} {2}", BalanceQuotes(AddQuotes(t.ParameterId, !t.ParameterIdToken.IsValueLiteral)), GetListSeparator(), BalanceQuotes(AddQuotes((t.Values.FirstOrDefault()?.GetStringValue()), t.Values.FirstOrDefault()?.IsValueLiteral != true)));
						  });
				#endregion

			}
		}

		private void ProcessBMatrixOverrides(IEnumerable<IFbParameterToken> overides, StringBuilder b)
		{
			// Ids and values are written raw and unbalanced, and a missing value gives VN=. For
			// example, VN=A2 and UDV=x give , "variables=[VN=A2, UDV=x]".
			b.Append(GetListSeparatorAndSpace());
			// var VN = BMATRIX(RCODES, "Row codes", A2, "Variable list", today) 
			// "variables=[VN=A2]"
			// V1 full example
			// "variables=[VN=RCODES,Variable list=Row codes,VN=A2,UDV=VN,asofdate=today]"
			b.Append('"'); // eg: BMATRIX(..., " variables=[VN=param, UDV=paramValue]");
			b.Append("variables=[");
			b.AppendItemsDelimited(overides,
					  GetListSeparatorAndSpace(),
					  (sb, t) =>
					  {
						  sb.AppendFormat("{0}={1}", t.ParameterId, t.Values.FirstOrDefault()?.GetStringValue());
					  });
			b.Append("]");
			b.Append('"');
		}

		private void ProcessBlobs(IFbFunctionToken token, StringBuilder b)
		{
			// V1 Convert the Custom_Fields_Text.xml items (Blobs/non-tokens)
			// back into the Function
			var blobs = token.OfType<IFbBlobToken>().ToList();

			if (blobs.Count > 0)
			{
				// The builder ends with "(" only when nothing was written after the opening
				// parenthesis, and only then is the leading separator left out.
				if (!b.ToString().EndsWith("("))
				{
					b.Append(GetListSeparatorAndSpace());
				}

				b.AppendItemsDelimited(blobs, GetListSeparatorAndSpace()
				, (sb, t) => t.Dispatch(this, sb));
			}
		}

		private string AddQuotes(string s, bool doAddQuotes)
		{
			// The result is balanced after wrapping, e.g. a"b becomes "a"b", which has three
			// quotes and ends in one, so it becomes ""a"b".
			return BalanceQuotes(doAddQuotes ? string.Format("\"{0}\"", s) : s);
		}

		/// <summary>
		/// On order to balance double quotes, we may need to add one to the end.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string BalanceQuotes(string s)
		{
			// An odd quote count gets one quote added: appended when the string does not end in a
			// quote, otherwise prepended. So ab"c becomes ab"c" and abc" becomes "abc". An even
			// count, and the empty string, come back unchanged.
			var qcount = s.Count(c => c == '\"');
			if (qcount % 2 == 1)
			{
				if (s.Last() != '\"')
				{
					return s + '\"';
				}
				return "\"" + s;
			}
			return s;
		}

		private string GetListSeparator()
		{
			return ",";
		}

		private string GetListSeparatorAndSpace()
		{
			return ", ";
		}

		private string GetMvpListSeparator()
		{
			return @",";
		}

		/// <summary>
		/// This holds the metadata of the function token most recently entered, so dispatching a
		/// nested function inside a value changes the separator for the rest of the outer function.
		/// </summary>
		private IFunctionMetadata _currentFunctionMetadata = null;

		private string GetMvpListSeparatorAndSpace()
		{
			// We don't have ParamenterToken metadata.
			// only function metadata and value => so can't check for StaticParameterListDelimited
			if ((_currentFunctionMetadata != null) && (_currentFunctionMetadata.BbFunctionFlags.HasFlag(BbFunctionFlagsEnum.SP)))
			{
				return "|";
			}
			return GetMvpListSeparator() + ' ';
		}

	}
}
