/*
 * Holds one parsed operand value: an optional Id, the value text and its qualifiers. The operand
 * parser fills these properties directly.
 */
using System.Collections.Generic;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation
{
	public class OperandValue : BaseExpressionTreeMember
    {
        public OperandValue()
        {
            // Starts as an empty list, so a value read without brackets still has a usable, empty
            // qualifier list.
            Qualifiers = new List<OperandValueQualifier>();
        }
        public string Id { get; set; }
        public string ValueText { get; set; }
        public IList<OperandValueQualifier> Qualifiers { get; set; }

        public void Parse()
        {
            return;
        }
    }
}
