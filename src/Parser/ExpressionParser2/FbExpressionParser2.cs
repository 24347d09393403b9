/*
 * Turns a formula string into a token hierarchy. Parse hands the text to the Excel expression
 * parser, and GenerateTokenHierarchy then walks the resulting tree. Process flattens the tree into
 * text tokens and function tokens, using the metadata helper to decide which function names are
 * known. For each known function, CreateFunctionToken maps its arguments to parameter and blob
 * tokens. Value building can recurse back into Process, so nested functions become nested tokens.
 * Every token is resolved from the injected container, so the three dependency properties must be
 * set before Parse is called.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.Services.DynamicParameter;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation;
using Talrotro.FunctionBuilder.UI.Parser.Factories;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;
using Talrotro.Util.ExcelFormulaParser4.Parser;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2
{
	/// <summary>
	/// Holds no parse state between calls; the only state Process threads through the recursion is
	/// passed in as arguments.
	/// </summary>
	public class FbExpressionParser2 : IExpressionParser
	{
		/// <summary>
		/// Every token, and the dynamic parameter services, are resolved from this container, so
		/// registrations decide the concrete token types.
		/// </summary>
		[Dependency]
		public IUnityContainer Container { get; set; }

		[Dependency]
		public IFbLogger Logger { get; set; }

		/// <summary>
		/// Supplies the function metadata that decides whether a function name becomes a function
		/// token or stays as plain text.
		/// </summary>
		[Dependency]
		public IModelMetadataHelper MetadataHelper { get; set; }

		/// <summary>
		/// Returns null for null, empty or whitespace input. Otherwise it returns a fully linked
		/// hierarchy with parents and identifiers already set.
		/// </summary>
		public IFbTokenHierarchy Parse(string expression, HostingAppEnum hostingApp = HostingAppEnum.Excel)
		{
			IFbTokenHierarchy result = null;

			if (string.IsNullOrWhiteSpace(expression) == false)
			{
				var loggerType = $"PARSE: {expression}";
				Logger.GetLogger(loggerType);

				// The test is case-insensitive and only checks the prefix. The replacements strip
				// the wrappers so that, for example, =BQL('"&A1&"') is parsed as =BQL(A1).
				if (expression.ToUpper().StartsWith("=BQL"))
				{
					expression = expression.Replace("(\'\"&", "(");
					expression = expression.Replace("&\"\')", ")");
				}

				// A new parser and tree factory are created for each call, so no tree state
				// carries over between parses.
				var parser = new ExcelExpressionParser(new Factories.TalrotroExcelExpressionTreeFactory());
				var expressionTree = parser.ParseExpression(expression);

				result = GenerateTokenHierarchy(expressionTree, hostingApp);
			}

			return result;
		}

		/// <summary>
		/// The steps run in a fixed order: the Word adjustment, the text dump, flattening through
		/// Process, then parent links, then identifiers. SetParents and InitializeUniqueIdentifiers
		/// need the finished tree, so they must stay after Process.
		/// </summary>
		private IFbTokenHierarchy GenerateTokenHierarchy(IExcelExpression excelExpression, HostingAppEnum hostingApp)
		{
			if (hostingApp == HostingAppEnum.Word)
			{
				ApplyWordFormulaFix(excelExpression);
			}

			var sb = new StringBuilder();
			var visitor = new ExpressionTreeVisitor(excelExpression);
			// Builds one line per node, indented two spaces per depth level. For example, an
			// operand "A1" at depth 2 with one value gives "    A1 <TalrotroOperand [nValues=1]>".
			visitor.VisitTree((n, i) =>
				{
					sb.Append(string.Empty.PadLeft(i * 2, ' '));
					sb.Append(n.Text);
					var type = n.GetType().Name;
					var nValues = string.Empty;
					var valueOperand = n as TalrotroOperand;
					if (valueOperand != null)
					{
						nValues = $" [nValues={valueOperand.Values.Count}]";
					}
					sb.AppendFormat(" <{0}{1}>", type, nValues);
					sb.AppendLine();
				}
			);

			var tokenDump = $"TOKENS: {sb.ToString()}";
			Logger.GetLogger(tokenDump);

			var tokenHierarchy = Container.Resolve<IFbTokenHierarchy>();
			var interveningStringBuilder = new StringBuilder();
			// The top level passes true, so any free text at the root becomes text-block tokens
			// rather than plain text tokens.
			Process(tokenHierarchy, interveningStringBuilder, excelExpression.OpMembers, true);
			tokenHierarchy.SetParents();
			tokenHierarchy.InitializeUniqueIdentifiers();
			return tokenHierarchy;
		}

		/// <summary>
		/// Works on quoted operands whose first value has blank text but carries qualifiers. It
		/// moves the first non-blank qualifier text into the value and drops all of that value's
		/// qualifiers. Only the first value of each operand is touched.
		/// </summary>
		private void ApplyWordFormulaFix(IExcelExpression excelExpression)
		{
			var visitor = new ExpressionTreeVisitor(excelExpression);
			visitor.VisitTree((n, i) =>
				{
					var o = n as TalrotroOperand;
					if (o != null && o.IsQuoted && o.Values.Any())
					{
						var firstOperandValue = o.Values.First();
						if (string.IsNullOrWhiteSpace(firstOperandValue.ValueText) && firstOperandValue.Qualifiers.Any())
						{
							var firstQualifier = firstOperandValue.Qualifiers.First();
							if (string.IsNullOrWhiteSpace(firstQualifier.QualifierText) == false)
							{
								firstOperandValue.ValueText = firstQualifier.QualifierText;
								firstOperandValue.Qualifiers.Clear();
							}
						}
					}
				}
			);
		}

		/// <summary>
		/// Walks the members in order. Each member whose name is found in the function metadata
		/// becomes a function token. The text of every other member is added to the shared builder,
		/// recursing into containers, so the text before, between and after functions is kept in
		/// order. The builder is passed into recursive calls and flushed only at function
		/// boundaries and at the end, so text from nested containers joins the surrounding text.
		/// </summary>
		private void Process(IFbPartsToken<IFbToken> partsToken, StringBuilder interveningStringBuilder, IEnumerable<IBaseExpressionTreeMember> arguments, bool textIsTextBlob)
		{
			arguments.ForEach(enumeratedItemMember =>
				{
					var isFunctionMemberHandled = false;
					var functionMember = enumeratedItemMember as IFunction;
					if (functionMember != null && !String.IsNullOrWhiteSpace(functionMember.Name))
					{
						IFunctionMetadata nestedFunctionMetadata;
						if (MetadataHelper.Metadata.TryGetFunctionMetadata(functionMember.Name, out nestedFunctionMetadata, false))
						{
							// This assigns the captured parameter. From here on, every flush in
							// this call, including the final one, produces text-block tokens, and
							// recursive calls inherit the new value.
							textIsTextBlob = true;

							// Flushing before the function token is added keeps the text that came
							// before it ahead of it in partsToken.
							if (interveningStringBuilder.Length > 0)
							{
								partsToken.Add(CreateTextToken(interveningStringBuilder.ToString(), textIsTextBlob));
								interveningStringBuilder.Clear();
							}

							// Must run before CreateFunctionToken, because a dynamic parameter
							// service may fill in parameter metadata that the argument mapping
							// then reads.
							LoadDynamicMetadata(nestedFunctionMetadata);

							partsToken.Add(CreateFunctionToken(functionMember, nestedFunctionMetadata));

							isFunctionMemberHandled = true;
						}
					}
					if (!isFunctionMemberHandled)
					{
						// A container's own text is appended before its children's text, so the
						// opening text of a container precedes its contents.
						interveningStringBuilder.Append(enumeratedItemMember.Text);
						var enumeratedItemContainer = enumeratedItemMember as IContainer;
						if (enumeratedItemContainer != null)
						{
							Process(partsToken, interveningStringBuilder, enumeratedItemContainer.OpMembers, textIsTextBlob);
						}
					}
				}
			);

			if (interveningStringBuilder.Length > 0)
			{
				partsToken.Add(CreateTextToken(interveningStringBuilder.ToString(), textIsTextBlob));
				interveningStringBuilder.Clear();
			}

			var isValueLiteral = false;
			var parameterValueToken = partsToken as IFbParameterValueToken;
			if (parameterValueToken != null)
			{
				// All() is true for an empty sequence, so no arguments, or only quoted operands,
				// leave the value non-literal. Any unquoted or non-operand member makes it
				// literal. An empty literal still gets one empty text part, so the value is never
				// left with no parts.
				if (!arguments.All(a => a is TalrotroOperand && ((TalrotroOperand)a).IsQuoted))
				{
					parameterValueToken.IsValueLiteral = true;
					isValueLiteral = true;
					if (!parameterValueToken.ValueParts.Any())
					{
						parameterValueToken.Add(CreateTextToken(""));
					}
				}
			}

			// Runs on every level, including recursive calls, so each parts token ends with no two
			// plain text tokens side by side.
			MergeAdjacentTextTokens(partsToken, isValueLiteral);
		}

		private void LoadDynamicMetadata(IFunctionMetadata functionMetadata)
		{
			if (!string.IsNullOrWhiteSpace(functionMetadata.OptionalParameterProviderServiceName))
			{
				var dynamicParameterService = Container.Resolve<IDynamicParameterService>(functionMetadata.OptionalParameterProviderServiceName);
				dynamicParameterService.GetParameterMetadata(functionMetadata, null);
			}
		}

		/// <summary>
		/// Arguments are first matched by position to the mandatory parameters in metadata order.
		/// For example, with four arguments and two mandatory parameters, arguments 0 and 1 take
		/// those parameters and arguments 2 and 3 remain. The same remaining list is then handed in
		/// turn to the range-blob, known-blob, id and no-value-id helpers, and finally paired into
		/// name/value arguments. The order of these calls decides which helper handles an argument.
		/// </summary>
		private IFbFunctionToken CreateFunctionToken(IFunction function, IFunctionMetadata functionMetadata)
		{
			var functionToken = Container.Resolve<IFbFunctionToken>();
			functionToken.FunctionId = function.Name;
			var parameters = new List<IFbParameterToken>();
			var blobs = new List<IFbBlobToken>();

			var argumentMatrix = ExpressionTreeUtility.GetArguments(function).ToList();
			var mandatoryParameterMetadataArray = functionMetadata.Parameters.Where(pm => pm.IsMandatory).ToArray();
            
            var argIdx = 0;
			for (; argIdx < argumentMatrix.Count; ++argIdx)
			{
				// With more mandatory parameters than arguments, the loop ends at the argument
				// count and the surplus mandatory parameters get no token.
				if (argIdx >= mandatoryParameterMetadataArray.Length)
				{
					break;
				}
				parameters.Add(CreateParameterToken(argumentMatrix[argIdx], mandatoryParameterMetadataArray[argIdx]));
			}

			var remainingArguments = argumentMatrix.Skip(argIdx).ToList();

			var relativeRangeText = ExpressionTreeUtility.RemovePairedExcelRangeBlobParameterArguments(remainingArguments).ToList();
			blobs.AddRange(relativeRangeText.Select(s => CreateBlobToken(s, true, isVisible:true)));

			var blobText = ExpressionTreeUtility.RemoveKnownBlobParameterArguments(remainingArguments).ToList();
			blobs.AddRange(blobText.Select(s => CreateBlobToken(s, false)));

			var idOperandValues = ExpressionTreeUtility.RemoveIdParameterArguments(remainingArguments).ToList();
			parameters.AddRange(idOperandValues.SelectMany(idov => CreateIdParameterTokens(idov, functionMetadata)));

			var idOnlyOperandValues = ExpressionTreeUtility.RemoveNoValueIdParameterArguments(remainingArguments, functionMetadata).ToList();
			parameters.AddRange(idOnlyOperandValues.SelectMany(idov => CreateIdParameterTokens(idov, functionMetadata)));

			// Runs after the id-based tokens are added but before the paired arguments, so only
			// tokens from positions and ids are merged.
			MergeParametersWithSimilarIds(parameters);

			var argumentPairs = ExpressionTreeUtility.GetArgumentPairs(remainingArguments).ToList();
			parameters.AddRange(argumentPairs.SelectMany(ap => CreateParameterTokens(ap, functionMetadata)));

			functionToken.Parameters = parameters;
			functionToken.Blobs = blobs;
			return functionToken;
		}

		/// <summary>
		/// For each parameter id that occurs more than once, the first token keeps its place, takes
		/// the values of the later ones in order, and the later tokens are removed. For example,
		/// two tokens with id X holding values a and b become one X token holding a, b.
		/// </summary>
		private void MergeParametersWithSimilarIds(List<IFbParameterToken> parameters)
		{
			parameters
				.Select(p => p.ParameterId)
				.Distinct()
				.Where(id => parameters.Count(p => p.ParameterId == id) > 1)
				.ToList()
				.ForEach(id =>
					{
						var conflictingIdParameters = parameters.Where(p => p.ParameterId == id).ToList();
						var firstIdParameter = conflictingIdParameters.First(p => p.ParameterId == id);
						conflictingIdParameters
							.Except(new [] { firstIdParameter })
							.ToList()
							.ForEach(p =>
								{
									p.Values.ToList().ForEach(firstIdParameter.Add);
									parameters.Remove(p);
								}
							);
					}
				);
		}

		/// <summary>
		/// Item1 holds the name parts and Item2 the value parts. When both are single quoted
		/// operands with equal value counts, the values are zipped into id parameters: names (A, B)
		/// with values (x, y) give A=x and B=y. Since equal counts are caught first, the no-value
		/// and multi-value branches are reached only when the value operand has two or more values.
		/// If metadata gives a maximum count of exactly 1, or nothing matches, the code falls
		/// through to the generic name/value path.
		/// </summary>
		private IEnumerable<IFbParameterToken> CreateParameterTokens(Tuple<IBaseExpressionTreeMember[], IBaseExpressionTreeMember[]> argPair, IFunctionMetadata functionMetadata)
		{
			if (argPair.Item1.Length == 1 && argPair.Item2.Length == 1)
			{
				var bo1 = argPair.Item1.First() as TalrotroOperand;
				var bo2 = argPair.Item2.First() as TalrotroOperand;
				if (bo1 != null && bo2 != null)
				{
					if (bo1.Values.Count == bo2.Values.Count && bo1.IsQuoted && bo2.IsQuoted)
					{
						// The ToList() fixes the pairs before projection, but the outer Select
						// stays lazy, so CreateIdParameter runs when the caller enumerates the
						// result.
						return Enumerable.Range(0, bo1.Values.Count).Select(i => new Tuple<OperandValue, OperandValue>(bo1.Values[i], bo2.Values[i])).ToList().Select(ovt => CreateIdParameter(ovt.Item1, ovt.Item2, functionMetadata));
					}
					else
					{
						IParameterMetadata parameterMetadata;
						// NOTE: Qualifier can be a no-value parameter with multiple instances
						if (bo1.Values.Count == 1 && bo1.IsQuoted
							&& bo2.Values.Count >= 1 && bo2.IsQuoted
							&& functionMetadata.TryGetParameterMetadata(bo1.Values.First().ValueText, out parameterMetadata, false))
						{
							if (parameterMetadata.MaxValueCount == 0)
							{
								var parameterToken = CreateParameterToken(bo1.Values.First().ValueText, false, false, true, FbParameterTypeEnum.Standard);
								if (parameterToken != null)
								{
									parameterToken.IsSupportsNoValue = true;
									return new[] { parameterToken };
								}
							}
							if (parameterMetadata.MaxValueCount > 1)
							{
								var parameterToken = CreateParameterToken(bo1.Values.First().ValueText, false, false, false, FbParameterTypeEnum.Standard);
								if (parameterToken != null)
								{
									parameterToken.IsSupportsMultiValue = true;
									parameterToken.Values = CreateParameterValues(bo2, parameterMetadata);
									return new[] { parameterToken };
								}
							}
						}
					}
				}
			}

			// Returns an empty array when the name cannot be turned into a token, so the pair is
			// dropped rather than producing a null entry.
			var parameterToken1 = CreateParameterToken(argPair.Item1, functionMetadata);
			if (parameterToken1 != null)
			{
				parameterToken1.Values = CreateParameterValues(argPair.Item2);
				return new[] { parameterToken1 };
			}

			return new IFbParameterToken[] { };
		}

		/// <summary>
		/// A single-member name resolves only when it is an operand with exactly one value. Quoted
		/// text is looked up in metadata first. Otherwise it becomes a builtin id, trimmed and
		/// marked literal when unquoted. A multi-member name with no Container member is joined
		/// into one literal builtin id. Every other shape returns null.
		/// </summary>
		private IFbParameterToken CreateParameterToken(IBaseExpressionTreeMember[] arg, IFunctionMetadata functionMetadata)
		{
			if (arg == null)
			{
				throw new ArgumentNullException(nameof(arg));
			}

			var argCount = arg.Length;
			switch (argCount)
			{
				case 0:
					throw new ArgumentException($"{nameof(arg)} is empty");
				case 1:
					IParameterMetadata parameterMetadata = null;

					var talrotroOperand = arg.First() as TalrotroOperand;
					if (talrotroOperand != null)
					{
						OperandValue operandValue = null;
						if (talrotroOperand.Values.Count == 1)
						{
							operandValue = talrotroOperand.Values[0];
							if (talrotroOperand.IsQuoted)
							{
								functionMetadata.TryGetParameterMetadata(operandValue.ValueText, out parameterMetadata, false);
							}

							if (parameterMetadata != null)
							{
								return CreateParameterToken(parameterMetadata);
							}
							else if (operandValue != null)
							{
								return CreateParameterToken(talrotroOperand.IsQuoted ? operandValue.ValueText : operandValue.ValueText.Trim(), false, !talrotroOperand.IsQuoted, false, FbParameterTypeEnum.Builtin);
							}
						}
					}
					break;
				default:
					if (arg.All(ap => !(ap is Container)))
					{
						return CreateParameterToken(String.Join("", arg.Select(ap => ap.Text)), false, true, false, FbParameterTypeEnum.Builtin);
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// The metadata lookup here passes true as its last argument, unlike the name lookups in
		/// CreateParameterTokens. Unknown names fall back to a builtin token with the same single
		/// non-literal value.
		/// </summary>
		private IFbParameterToken CreateIdParameter(OperandValue ov1, OperandValue ov2, IFunctionMetadata functionMetadata)
		{
			if (ov1 == null)
			{
				throw new ArgumentNullException(nameof(ov1));
			}

			if (ov2 == null)
			{
				throw new ArgumentNullException(nameof(ov2));
			}

			IParameterMetadata parameterMetadata;
			if (functionMetadata.TryGetParameterMetadata(ov1.ValueText, out parameterMetadata, true))
			{
				var pt = CreateParameterToken(parameterMetadata);
				pt.Values = CreateParameterValues(ov2.ValueText);
				return pt;
			}
			else
			{
				var pt = CreateParameterToken(ov1.ValueText, false, false, false, FbParameterTypeEnum.Builtin);
				pt.Values = CreateParameterValues(ov2.ValueText);
				return pt;
			}
		}

		/// <summary>
		/// A variables operand value yields one override-style token per qualifier. Otherwise the
		/// operand value's Id names the parameter, and its ValueText becomes the single value.
		/// </summary>
		private IEnumerable<IFbParameterToken> CreateIdParameterTokens(OperandValue operandValue, IFunctionMetadata functionMetadata)
		{
			if (operandValue == null)
			{
				throw new ArgumentNullException(nameof(operandValue));
			}

			IParameterMetadata parameterMetadata;
			if (ExpressionTreeUtility.IsVariablesOperandValue(operandValue))
			{
				return operandValue.Qualifiers.Select(q => CreateOverrideToken(q.QualifierText, q.QualifierValues, false));
			}
			else if (functionMetadata.TryGetParameterMetadata(operandValue.Id, out parameterMetadata, true))
			{
				var pt = CreateParameterToken(parameterMetadata);
				pt.Values = CreateParameterValues(operandValue.ValueText);
				return new[] { pt };
			}
			else
			{
				var pt = CreateParameterToken(operandValue.Id, false, false, false, FbParameterTypeEnum.Builtin);
				pt.Values = CreateParameterValues(operandValue.ValueText);
				return new[] { pt };
			}
		}

		/// <summary>
		/// Throws on null or empty input. A single quoted operand is treated as a plain literal
		/// value and checked against metadata. Several parts, a non-operand or an unquoted operand
		/// are flattened through Process into one literal value, which can hold nested function
		/// tokens.
		/// </summary>
		private IFbParameterToken CreateParameterToken(IBaseExpressionTreeMember[] argumentParts, IParameterMetadata parameterMetadata)
		{
			if (argumentParts == null)
			{
				throw new ArgumentNullException(nameof(argumentParts));
			}

			if (parameterMetadata == null)
			{
				throw new ArgumentNullException(nameof(parameterMetadata));
			}

			if (argumentParts.Length == 0)
			{
				throw new ApplicationException("argumentParts is empty in CreateParameterToken");
			}

			var result = CreateParameterToken(parameterMetadata);

			var talrotroOperand = argumentParts.First() as TalrotroOperand;
			if (argumentParts.Length > 1 || talrotroOperand == null || talrotroOperand.IsQuoted == false)
			{
				// NOTE: We have multiple parts or the single part isn't a quoted operand (i.e. messy parameter expression)
				var textTokenBuilder = new StringBuilder();
				var parameterValueToken = Container.Resolve<IFbParameterValueToken>();
				parameterValueToken.IsValueLiteral = true;
				// Passes false, so free text stays as plain text tokens until a known function is
				// met.
				Process(parameterValueToken, textTokenBuilder, argumentParts, false);
				result.Values = new[] { parameterValueToken };
			}
			else
			{
				// NOTE: The parameter is a quoted operand (i.e. probable literal)
				result.Values = CreateParameterValues(talrotroOperand, parameterMetadata);
			}

			return result;
		}

		/// <summary>
		/// A maximum value count of 0 marks the token as no-value, and a count above 1 marks it as
		/// multi-value. Overrides are supported whenever the metadata names an override provider.
		/// </summary>
		private IFbParameterToken CreateParameterToken(IParameterMetadata parameterMetadata)
		{
			var result = CreateParameterToken(parameterMetadata.Id, parameterMetadata.IsMandatory, false, parameterMetadata.MaxValueCount == 0, parameterMetadata.FbParameterType);
			result.BbParameterDataType = parameterMetadata.BbParameterDataType;
			result.IsSupportsMultiValue = parameterMetadata.MaxValueCount > 1;
			result.IsSupportsOverrides = !string.IsNullOrWhiteSpace(parameterMetadata.AsyncOverridesServiceProviderName);
			result.IsSupportsPlaceholderValues = parameterMetadata.IsSupportsPlaceholderValues;
			result.IsPerValueOverrides = parameterMetadata.IsPerValueOverrides;
			result.QuoteMode = parameterMetadata.QuoteMode;
			return result;
		}

		private IFbParameterToken CreateParameterToken(string parameterId, bool isMandatory, bool isIdLiteral, bool isNoValue, FbParameterTypeEnum parameterType)
		{
			var result = Container.Resolve<IFbParameterToken>();
			result.ParameterId = parameterId;
			result.ParameterIdToken.IsValueLiteral = isIdLiteral;
			result.IsMandatory = isMandatory;
			result.IsSupportsNoValue = isNoValue;
			// Mandatory parameters are shown by position, so only optional ones display their
			// name.
			result.DoShowParameterName = !isMandatory;
			result.ParameterType = parameterType;

			return result;
		}

		/// <summary>
		/// A single value is used as is, and several values are bracketed and comma-joined: values
		/// a and b give "[a,b]". No values give "[]".
		/// </summary>
		private IFbParameterToken CreateOverrideToken(string overrideId, IEnumerable<string> overrideValues, bool isOverrideValueLiteral)
		{
			var result = CreateParameterToken(overrideId, false, false, false, FbParameterTypeEnum.Builtin);
			var ovs = overrideValues.ToArray();
			result.Values = new IFbParameterValueToken[]
			{
				new FbParameterValueToken()
				{
					ValueParts = new IFbToken[]
					{
						new FbTextToken()
						{
							Text = ovs.Length == 1 ? ovs.First() : $"[{String.Join(",", ovs)}]"
						}
					},
					IsValueLiteral = isOverrideValueLiteral
				}
			};
			return result;
		}

		/// <summary>
		/// The shortcut applies only to one operand with one value; unquoted text is trimmed and
		/// marked literal. Any other shape, including an empty argument list, goes through Process.
		/// For an empty list, Process adds a single empty text part.
		/// </summary>
		private IEnumerable<IFbParameterValueToken> CreateParameterValues(IEnumerable<IBaseExpressionTreeMember> arg)
		{
			var pv = Container.Resolve<IFbParameterValueToken>();
			var invariantArg = arg.ToArray();
			if (invariantArg.Length == 1)
			{
				var singleParamBo = invariantArg.First() as TalrotroOperand;
				if (singleParamBo != null)
				{
					if (singleParamBo.Values.Count() == 1)
					{
						string pvText = singleParamBo.Values.First().ValueText;
						if (singleParamBo.IsQuoted == false)
						{
							pvText = pvText.Trim();
						}
						pv.ValueParts = new IFbTextToken[] { CreateTextToken(pvText) };
						pv.IsValueLiteral = !singleParamBo.IsQuoted;
						return new[] { pv };
					}
				}
			}
			var tokenbuilder = new StringBuilder();
			Process(pv, tokenbuilder, arg, false);
			return new[] { pv };
		}

		private IEnumerable<IFbParameterValueToken> CreateParameterValues(TalrotroOperand talrotroOperand, IParameterMetadata parameterMetadata)
		{
			if (talrotroOperand == null)
			{
				throw new ArgumentNullException(nameof(talrotroOperand));
			}

			if (parameterMetadata == null)
			{
				throw new ArgumentNullException(nameof(parameterMetadata));
			}

			// Rejects an operand with more values than allowed; for example, three values against
			// a maximum of 2 throws.
			if (talrotroOperand.Values.Count > parameterMetadata.MaxValueCount)
			{
				throw new ApplicationException($"The {parameterMetadata.Id} parameter has more than {parameterMetadata.MaxValueCount} values");
			}

			// Plain-text parameters bypass per-value handling and use the operand's whole text
			// instead.
			if (parameterMetadata.BbParameterDataType == BbParameterDataTypeEnum.PlainText)
			{
				return CreatePlainTextParameterValues(talrotroOperand, parameterMetadata);
			}

			var result = new List<IFbParameterValueToken>();

			foreach (var operandValue in talrotroOperand.Values)
			{
				var parameterValueToken = Container.Resolve<IFbParameterValueToken>();
				// NOTE: Assumes no functions in param value...
				var valueText = operandValue.ValueText;
				if (!talrotroOperand.IsQuoted)
				{
					valueText = valueText.Trim();
				}
				var valueToken = CreateTextToken(valueText, textIsTextBlock:false);
				parameterValueToken.ValueParts = new[] { valueToken };
				// Uses the untrimmed text, so an unquoted value of only spaces is trimmed to empty
				// but still not treated as a placeholder.
				parameterValueToken.IsPlaceholderValue = operandValue.ValueText.Length == 0 && parameterMetadata.IsSupportsPlaceholderValues;
				parameterValueToken.IsValueLiteral = !talrotroOperand.IsQuoted;
				parameterValueToken.Overrides = operandValue.Qualifiers.Any() && parameterMetadata.MayHaveOverrides
					? CreateParameterValueOverrideToken(talrotroOperand, operandValue, parameterMetadata)
					: new IFbParameterValueOverrideToken[]{};
				// When the value has qualifiers but the parameter takes no overrides, the
				// displayed part becomes the first qualifier text with single quotes removed (for
				// example 'Q' shows as Q). The value text is parsed case-insensitively as a
				// universe function, and a failed parse leaves the enum's default value.
				if (operandValue.Qualifiers.Any() && !parameterMetadata.MayHaveOverrides)
				{
					// NOTE: Create the universe tokens instead for RELATIVERANGEX and similar
					valueToken = CreateTextToken(operandValue.Qualifiers.First().QualifierText.Replace("\'", ""), false);
					parameterValueToken.ValueParts = new[] { valueToken };
					FbUniverseFunctionEnum uniFunc;
					var success = Enum.TryParse(operandValue.ValueText, true, out uniFunc);
					parameterValueToken.UniverseFunction = uniFunc;
				}
				result.Add(parameterValueToken);
			}

			return result.AsEnumerable();
		}

		/// <summary>
		/// Trims the operand's full text and strips one pair of surrounding double quotes, so "abc"
		/// becomes abc. A value that had quotes is marked non-literal and an unquoted one is marked
		/// literal.
		/// </summary>
		private IEnumerable<IFbParameterValueToken> CreatePlainTextParameterValues(TalrotroOperand talrotroOperand, IParameterMetadata parameterMetadata)
		{
			var result = Container.Resolve<IFbParameterValueToken>();

			var isLiteral = false;

			var valueText = (talrotroOperand.Text ?? string.Empty).Trim();
			if (valueText.StartsWith("\"") && valueText.EndsWith("\""))
			{
				valueText = valueText.Substring(1, valueText.Length - 2);
				isLiteral = true;
			}

			var valueToken = CreateTextToken(valueText, textIsTextBlock: false);
			result.ValueParts = new[] { valueToken };
			result.IsPlaceholderValue = false ;
			result.IsValueLiteral = !isLiteral;
			result.Overrides = new IFbParameterValueOverrideToken[] { };

			return new [] {result};
		}

		/// <summary>
		/// Always yields exactly one non-literal, non-placeholder value holding the string
		/// unchanged.
		/// </summary>
		private IEnumerable<IFbParameterValueToken> CreateParameterValues(string s)
		{
			var result = Container.Resolve<IFbParameterValueToken>();

			var valueText = s;
			var valueToken = CreateTextToken(valueText, textIsTextBlock:false);
			result.ValueParts = new[] { valueToken };
			result.IsPlaceholderValue = false;
			result.IsValueLiteral = false;

			return new[] {result};
		}

		/// <summary>
		/// Skips qualifiers with blank text, no values or a blank first value. The result is lazy,
		/// so the qualifiers are read when the overrides are enumerated, not here. Both literal
		/// flags follow the operand being unquoted.
		/// </summary>
		private IEnumerable<IFbParameterValueOverrideToken> CreateParameterValueOverrideToken(TalrotroOperand operand, OperandValue operandValue, IParameterMetadata parameterMetadata)
		{
			return operandValue.Qualifiers
				.Where(q => !String.IsNullOrWhiteSpace(q.QualifierText) && q.QualifierValues.Any() && (!string.IsNullOrWhiteSpace(q.QualifierValues.First())))
				.Select(q =>
					{
						var b = q.QualifierValues.Count == 1 ? q.QualifierValues.First() : $"[{string.Join(",", q.QualifierValues)}]"; 
						return new FbParameterValueOverrideToken()
						{
							OverrideId = q.QualifierText,
							IsOverrideIdLiteral = !operand.IsQuoted,
							OverrideValue = b,
							IsOverrideValueLiteral = !operand.IsQuoted
						};
					}
				);
		}

		private IFbBlobToken CreateBlobToken(string s, bool isValueLiteral, bool isVisible = false)
		{
			var result = Container.Resolve<IFbBlobToken>();
			result.Text = s;
			result.IsValueLiteral = isValueLiteral;
			result.IsVisible = isVisible;
			return result;
		}

		/// <summary>
		/// The flag picks between a plain text token and a text-block token. Only plain text tokens
		/// are candidates for merging.
		/// </summary>
		private IFbToken CreateTextToken(string s, bool textIsTextBlock)
		{
			if (textIsTextBlock == false)
			{
				return CreateTextToken(s);
			}

			return CreateTextBlockToken(s);
		}

		private IFbTextToken CreateTextToken(string s)
		{
			var result = Container.Resolve<IFbTextToken>();
			result.Text = s;
			return result;
		}

		private IFbTextBlockToken CreateTextBlockToken(string s)
		{
			var result = Container.Resolve<IFbTextBlockToken>();
			result.Text = s;
			return result;
		}

		/// <summary>
		/// Repeatedly merges the first adjacent pair of text tokens until none remain. For example,
		/// ["A(", "1", function, ")"] becomes ["A(1", function, ")"]. The trim is applied only to a
		/// literal value left with exactly one text part.
		/// </summary>
		private static void MergeAdjacentTextTokens(IFbPartsToken<IFbToken> partsToken, bool isLiteral)
		{
			int idx;
			while ((idx = GetIndexOfAdjacentTextTokens(partsToken)) >= 0)
			{
				var tokenA = partsToken[idx] as IFbTextToken;
				var tokenB = partsToken[idx + 1] as IFbTextToken;
				if (tokenA != null && tokenB != null)
				{
					tokenA.Text += tokenB.Text;
					partsToken.Remove(tokenB);
				}
				else
				{
					throw new ApplicationException($"Illegal state at index {idx} in MergeAdjacentTextTokens");
				}
			}

			if (isLiteral && (partsToken.Count == 1))
			{
				var tb = partsToken[0] as IFbTextToken;
				if (tb != null)
				{
					var s = tb.Text;
					tb.Text = s.Trim();
				}
			}
		}

		/// <summary>
		/// Returns the index of the first of two consecutive text tokens, or -1. With zero or one
		/// parts the loop does not run.
		/// </summary>
		private static int GetIndexOfAdjacentTextTokens(IFbPartsToken<IFbToken> partsToken)
		{
			for (int idx = 0; idx < partsToken.Count - 1; ++idx)
			{
				if ((partsToken[idx] is IFbTextToken) && (partsToken[idx + 1] is IFbTextToken))
				{
					return idx;
				}
			}

			return -1;
		}
	}
}
