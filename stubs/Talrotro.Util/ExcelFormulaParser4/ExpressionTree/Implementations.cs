// Stands in for Talrotro.Util's ExcelFormulaParser4 expression tree nodes.
using System.Collections.Generic;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;

namespace Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations
{
    public abstract class BaseExpressionTreeMember : IBaseExpressionTreeMember
    {
        public string Text { get; set; }
    }

    public class Container : BaseExpressionTreeMember, IContainer
    {
        internal readonly List<IBaseExpressionTreeMember> Members = new List<IBaseExpressionTreeMember>();

        public IEnumerable<IBaseExpressionTreeMember> OpMembers
        {
            get { return Members; }
        }
    }

    public class ExcelExpression : Container, IExcelExpression
    {
    }

    public class Function : Container, IFunction
    {
        public string Name { get; internal set; }
    }

    public class CloseContainer : BaseExpressionTreeMember, ICloseContainer
    {
    }

    public class Delimiter : BaseExpressionTreeMember, IDelimiter
    {
    }

    public class Operator : BaseExpressionTreeMember, IOperator
    {
    }

    public class SimpleOperand : BaseExpressionTreeMember, ISimpleOperand
    {
        /// <summary>The function, group or expression the operand sits in.</summary>
        public IContainer Parent { get; internal set; }

        /// <summary>True for an array constant such as {1,2;3,4}; Vector then holds its elements.</summary>
        public bool IsArray { get; internal set; }

        public List<ISimpleOperand> Vector { get; } = new List<ISimpleOperand>();

        bool ISimpleOperand.IsQuoted
        {
            get
            {
                var text = (Text ?? string.Empty).Trim();
                return text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"';
            }
        }

        /// <summary>Called once the operand is in the tree; a subclass reads its text here.</summary>
        public virtual void ParseInterior()
        {
        }
    }
}
