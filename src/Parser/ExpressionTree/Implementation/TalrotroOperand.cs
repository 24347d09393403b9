/*
 * Operand node that parses its own interior by handing itself to a fresh BrabelorOperandParser,
 * which sets IsQuoted and replaces Values.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.UI.Parser;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation
{
	public class TalrotroOperand : SimpleOperand, ISimpleOperand
    {
        public TalrotroOperand()
        {
            Values = new List<OperandValue>();
        }

	    public bool IsQuoted { get; set; }
        public IList<OperandValue> Values { get; set; }

        public override void ParseInterior()
        {
            // The parent function's name, or null when the parent is not a Function, decides the
            // parser's separator. A new parser per call keeps that choice from carrying over to
            // other operands.
            string functionId = null;
            var function = Parent as Function;
            if ( function != null )
            {
                functionId = function.Name;
            }

            var parser = new BrabelorOperandParser( functionId );
            parser.Parse( this );

            return;
        }
    }
}
