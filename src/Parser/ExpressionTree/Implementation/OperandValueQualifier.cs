/*
 * Holds one qualifier of an operand value: its name text and zero or more values. The list starts
 * empty, so a qualifier written without '=' still has one.
 */
using System.Collections.Generic;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation
{
	public class OperandValueQualifier : BaseExpressionTreeMember
    {
        public OperandValueQualifier()
        {
            QualifierValues = new List<string>();
        }
        public string QualifierText { get; set; }
        public IList<string> QualifierValues { get; set; }
    }
}
