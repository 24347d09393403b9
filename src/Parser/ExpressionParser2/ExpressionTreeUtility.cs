using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation;
using Talrotro.Util;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2
{
    // A pile of static helper functions for processing function arguments
    public static class ExpressionTreeUtility
    {
        /// <summary>
        /// Pairs arguments in positions (0,1), (2,3) and so on; an odd final argument is ignored,
        /// and incompatible pairs are dropped rather than shifting the pairing.
        /// </summary>
        public static IEnumerable<Tuple<IBaseExpressionTreeMember[], IBaseExpressionTreeMember[]>> GetArgumentPairs(IEnumerable<IBaseExpressionTreeMember[]> arguments)
        {
            var pairs = new List<Tuple<IBaseExpressionTreeMember[], IBaseExpressionTreeMember[]>>();

            var items = arguments.ToList();
            var count = items.Count;
            // Stepping by two keeps pairs aligned; with 5 arguments, i takes 0 and 2 and the fifth
            // is skipped.
            for (int i = 0; i + 1 < count; i += 2)
            {
                var pair = new Tuple<IBaseExpressionTreeMember[], IBaseExpressionTreeMember[]>(items[i], items[i + 1]);
                if (ArgumentsAreCompatible(pair))
                {
                    pairs.Add(pair);
                }
            }

            return pairs.AsEnumerable();
        }

        /// <summary>
        ///     If one argument is not multi-value, they are compatible or it is a quoted single value.
        ///     If they are both multi-value then they must be the same length.
        /// </summary>
        /// <param name="argPair"></param>
        /// <returns></returns>
        private static bool ArgumentsAreCompatible(
            Tuple<IBaseExpressionTreeMember[], IBaseExpressionTreeMember[]> argPair)
        {
            if (argPair.Item1.Length > 1 || argPair.Item2.Length > 1)
            {
                return true;
            }

            // Both arguments have exactly one member here, since any longer argument returned
            // above; the second condition only fails when one argument is empty.
            if (argPair.Item1.Length == 1 || argPair.Item2.Length == 1)
            {
                var op1 = argPair.Item1.First() as TalrotroOperand;
                var op2 = argPair.Item2.First() as TalrotroOperand;
                if (op1 != null && op2 != null)
                {
                    // Equal value counts are compatible, e.g. 3 and 3. A single quoted value also
                    // pairs with any non-empty list, e.g. one quoted ID against 4 values; the
                    // reverse order, many against one quoted, is rejected.
                    return op1.Values.Count == op2.Values.Count || (op1.Values.Count == 1 && op1.IsQuoted && (op2.Values.Count >= 1));
                }
                else
                {
                    // Pairs where either single member is not an operand are never compatible.
                    return false;
                }
            }

            return false;
        }
        /// <summary>
        ///     Extract the QuotedString members that should be categorized as Id Parameters and
        ///     remove the corresponding arguments from the list.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static IEnumerable<OperandValue> RemoveIdParameterArguments(List<IBaseExpressionTreeMember[]> arguments)
        {
            var idParameters = new List<OperandValue>();
            var matched = new List<IBaseExpressionTreeMember[]>();
            foreach (var argMembers in arguments)
            {
                if (argMembers.Length == 1)
                {
                    var operand = argMembers.First() as TalrotroOperand;
                    // Only an operand could be populated with a collection of values,
                    // e.g. ={'IBM US US1342345/US559848', 'AAPL US US1234556' }
                    if (operand != null && operand.IsQuoted)
                    {
                        // For multi-valued operands of (quoted) IDs, fill in blank IDs
                        // based on the first specified ID.  This happens with hardcoded
                        // equities where users specify country classifications in the
                        // exchange field instead of in a Country/Region column.
                        if (operand.Values.Any())
                        {
                            // Blank IDs inherit the most recent non-blank ID before them, not only
                            // the first one, because firstId is moved forward whenever a value has
                            // its own ID. A leading blank stays blank.
                            var firstId = operand.Values.First().Id;
                            operand.Values.ForEach(
                                v =>
                                {
                                    if (string.IsNullOrWhiteSpace(v.Id))
                                    {
                                        v.Id = firstId;
                                    }
                                    else
                                    {
                                        firstId = v.Id;
                                    }
                                });
                        }

                        //adding a bool flag so we only add/remove it if one of the values has a valid id
                        var valueAdded = false;
                        // Values whose ID is still blank after filling are not returned, but they
                        // remain in the operand.
                        foreach (var value in operand.Values)
                        {
                            if (!string.IsNullOrWhiteSpace(value.Id))
                            {
                                idParameters.Add(value);
                                valueAdded = true;
                            }
                        }

                        // The argument is removed only when at least one value has an ID, so an
                        // all-blank quoted operand stays an ordinary argument.
                        if (valueAdded)
                        {
                            matched.Add(argMembers);
                        }
                    }
                }
            }

            // Remove the matches
            matched.ForEach(a => arguments.Remove(a));

            return idParameters.AsEnumerable();
        }

        /// <summary>
        ///     Extract the QuotedString members that look like a bare Id with no Value qualifier.
        ///     This most likely occurs as an incomplete entry while typing a cell value.
        ///     It does not get stored in the cell value itself.
        ///     This mainly serves to commit the Id so that it no longer shows up as a 1-character
        ///     string after deserialization.
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="functionMetadata"></param>
        /// <returns></returns>
        public static IEnumerable<OperandValue> RemoveNoValueIdParameterArguments(List<IBaseExpressionTreeMember[]> arguments, IFunctionMetadata functionMetadata)
        {
            var idParameters = new List<OperandValue>();
            // Only optional parameters that take no values can be a bare ID, e.g. a flag typed
            // without a value.
            var optionalParamMetadatas =
                functionMetadata.Parameters.Where(pmd => !pmd.IsMandatory && pmd.MaxValueCount == 0).ToArray();

            var matched = new List<IBaseExpressionTreeMember[]>();
            foreach (var argMembers in arguments)
            {
                if (argMembers.Length == 1)
                {
                    var operand = argMembers.First() as TalrotroOperand;
                    // Only an operand could be populated with a collection of values,
                    // e.g. ={'IBM US US1342345/US559848', 'AAPL US US1234556' }
                    if (operand != null && operand.IsQuoted)
                    {
                        var idFound = false;
                        foreach (var operandValue in operand.Values)
                        {
                            // A value matches when its text equals such a parameter ID, ignoring
                            // case; its text is then moved into Id and cleared, which changes the
                            // operand in place.
                            if (!string.IsNullOrWhiteSpace(operandValue.ValueText) && optionalParamMetadatas.Any(pmd => pmd.Id.Equals(operandValue.ValueText, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                operandValue.Id = operandValue.ValueText;
                                operandValue.ValueText = string.Empty;
                                idParameters.Add(operandValue);
                                idFound = true;
                            }
                        }

                        if (idFound)
                        {
                            matched.Add(argMembers);
                        }
                    }
                }
            }

            // Remove the matches
            matched.ForEach(a => arguments.Remove(a));

            return idParameters.AsEnumerable();
        }

        // Matches strings of the format 'cols=[0-9]+;rows=[0-9]+'
        public static Regex ColsRowsRegex = new Regex("^\\s*cols\\=\\d+;rows=\\d+\\s*$");

        /// <summary>
        ///     Extract the List members that should be categorized as Known Blob Parameters and remove the
        ///     corresponding arguments from the list.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static IEnumerable<string> RemoveKnownBlobParameterArguments(List<IBaseExpressionTreeMember[]> arguments)
        {
            var blobs = new List<string>();
            var matched = new List<IBaseExpressionTreeMember[]>();
            foreach (var argMembers in arguments)
            {
                if (argMembers.Length == 1)
                {
                    if (!string.IsNullOrWhiteSpace(argMembers.First().Text))
                    {
                        // Quotes are stripped and whitespace trimmed before matching, so the
                        // stored blob is the bare text, e.g. cols=3;rows=2.
                        var argTxt = argMembers.First().Text.Strip("\"").Trim();
                        // Match the format 'cols=[0-9]+;rows=[0-9]+'
                        if (ColsRowsRegex.IsMatch(argTxt))
                        {
                            blobs.Add(argTxt);
                            matched.Add(argMembers);
                        }
                    }
                }
            }

            // Remove the matches
            matched.ForEach(a => arguments.Remove(a));

            return blobs.AsEnumerable();
        }


        /// <summary>
        ///     If two adjacent arguments are strings that parse as Excel ranges of
        ///     equal size, group them as a known blob.
        ///     Extract the QuotedString members that should be categorized as Known Blob Parameters and remove the
        ///     corresponding arguments from the list.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static IEnumerable<string> RemovePairedExcelRangeBlobParameterArguments(List<IBaseExpressionTreeMember[]> arguments)
        {
            var matched = new List<IBaseExpressionTreeMember[]>();
            var blobs = new List<string>();
            ExcelAddress left, right;
            // Adjacent pairs are scanned left to right; after a match the index skips the right
            // argument so one range cannot join two pairs.
            for (int i = 0; i < arguments.Count - 1; i++)
            {
                var leftOperand = arguments[i].Length == 1 ? arguments[i][0] as TalrotroOperand : null;
                var rightOperand = arguments[i + 1].Length == 1 ? arguments[i + 1][0] as TalrotroOperand : null;
                if (leftOperand != null &&
                    rightOperand != null &&
                    leftOperand.Values.Count == 1 &&
                    rightOperand.Values.Count == 1 &&
                    leftOperand.Values.First().ValueText.IsExcelRange(out left) &&
                    rightOperand.Values.First().ValueText.IsExcelRange(out right))
                {
                    var leftSize = left.RangeSize();
                    var rightSize = right.RangeSize();
                    // Ranges pair only when their sizes are equal, e.g. A1:B3 and D1:E3 are both 2
                    // by 3. Blobs are added left then right, in argument order.
                    if (leftSize.Equals(rightSize))
                    {
                        blobs.Add(leftOperand.Values.First().ValueText);
                        blobs.Add(rightOperand.Values.First().ValueText);
                        matched.Add(arguments[i]);
                        matched.Add(arguments[i + 1]);
                        
                        // Skip past the right argument.
                        i++;
                    }
                }
            }

            // Remove the matches
            matched.ForEach(a => arguments.Remove(a));

            return blobs.AsEnumerable();
        }

        /// <summary>
        /// Iterate through the function's parameter member
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        public static IEnumerable<IBaseExpressionTreeMember[]> GetArguments(IFunction function)
        {
            // Create a Stack data structure from OpMembers so we can process them in the
            // same order that we would see them in the formula string.
            var members = new Stack<IBaseExpressionTreeMember>(function.OpMembers.AsEnumerable().Reverse());
            var arguments = new List<IBaseExpressionTreeMember[]>();
            // Read ahead until hitting a comma, marking and next argument set
            while (true)
            {
                // Each call consumes up to and including the next delimiter or closing container.
                // An empty result ends the loop, so two delimiters in a row also stop collection
                // and later arguments are dropped.
                var arg = GetArgumentMembers(members).ToArray();
                if (!arg.Any())
                {
                    break;
                }
                arguments.Add(arg);
            }
            // Handle function with no parameters - will have a single empty member
            if (arguments.Count == 1 && arguments.First().Length == 1 && 
                string.IsNullOrWhiteSpace(arguments.First().First().Text))
            {
                arguments = new List<IBaseExpressionTreeMember[]>();
            }
            return arguments.AsEnumerable();
        }

        /// <summary>
        /// Collect the members of the next argument, up to a delimiter or closing container
        /// </summary>
        /// <param name="members"></param>
        /// <returns></returns>
        public static IEnumerable<IBaseExpressionTreeMember> GetArgumentMembers(Stack<IBaseExpressionTreeMember> members)
        {
            var argmembers = new List<IBaseExpressionTreeMember>();
            while (members.Any())
            {
                var m = members.Pop();

                // The delimiter or closer is popped and discarded, not returned, so the next call
                // starts at the following argument. Nested containers are not tracked; any closer
                // ends the argument.
                if (m is IDelimiter || m is ICloseContainer)
                {
                    break;
                }

                argmembers.Add(m);
            }
            return argmembers.AsEnumerable();
        }

        /// <summary>
        ///     Find out whether or not this term indicates a variables operand
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public static bool IsVariablesOperand(TalrotroOperand operand)
        {
            // Only a single-valued operand qualifies; a list that contains a variables value does
            // not.
            return operand.Values.Count() == 1 && IsVariablesOperandValue(operand.Values.First());
        }

        public static bool IsVariablesOperandValue(OperandValue operandValue)
        {
            // The ID must be variables, ignoring case, and it must carry at least one qualifier; a
            // bare variables ID is not treated as the variables argument.
            return !string.IsNullOrWhiteSpace(operandValue.Id) && operandValue.Id.Equals("variables", StringComparison.InvariantCultureIgnoreCase) &&
                   operandValue.Qualifiers.Any();
        }

    }
}
