// Stands in for Talrotro.Util's ExcelFormulaParser4 expression tree interfaces.
using System.Collections.Generic;

namespace Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces
{
    /// <summary>A node of the tree; its Text is the source text it was read from.</summary>
    public interface IBaseExpressionTreeMember
    {
        string Text { get; }
    }

    /// <summary>A node with children: the whole expression, a function or a parenthesised group.</summary>
    public interface IContainer : IBaseExpressionTreeMember
    {
        IEnumerable<IBaseExpressionTreeMember> OpMembers { get; }
    }

    public interface IExcelExpression : IContainer
    {
    }

    /// <summary>Text is "NAME(" and the members end with the ICloseContainer when the ')' is there.</summary>
    public interface IFunction : IContainer
    {
        string Name { get; }
    }

    /// <summary>The ')' that ends a function or a group, last among its members.</summary>
    public interface ICloseContainer : IBaseExpressionTreeMember
    {
    }

    /// <summary>An argument separator: ',' or ';'.</summary>
    public interface IDelimiter : IBaseExpressionTreeMember
    {
    }

    /// <summary>An operator such as '&amp;', '+' or '&lt;&gt;'.</summary>
    public interface IOperator : IBaseExpressionTreeMember
    {
    }

    /// <summary>A string, number, name, cell reference or range, or an array constant.</summary>
    public interface ISimpleOperand : IBaseExpressionTreeMember
    {
        bool IsQuoted { get; }
    }
}
