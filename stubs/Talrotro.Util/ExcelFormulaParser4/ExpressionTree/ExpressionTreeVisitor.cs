// Stands in for Talrotro.Util's ExcelFormulaParser4 ExpressionTreeVisitor.
using System;
using System.Collections.Generic;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;

namespace Talrotro.Util.ExcelFormulaParser4.ExpressionTree
{
    /// <summary>Walks the tree depth first, parents before children; the top level has depth 0.</summary>
    public class ExpressionTreeVisitor
    {
        private readonly IExcelExpression _excelExpression;

        public ExpressionTreeVisitor(IExcelExpression excelExpression)
        {
            _excelExpression = excelExpression;
        }

        public void VisitTree(Action<IBaseExpressionTreeMember, int> visit)
        {
            Visit(_excelExpression.OpMembers, 0, visit);
        }

        private static void Visit(IEnumerable<IBaseExpressionTreeMember> members, int depth, Action<IBaseExpressionTreeMember, int> visit)
        {
            foreach (var member in members)
            {
                visit(member, depth);
                if (member is IContainer container)
                {
                    Visit(container.OpMembers, depth + 1, visit);
                }
            }
        }
    }
}
