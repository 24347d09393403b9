// Stands in for Talrotro.Util's ExcelFormulaParser4 tree factory.
using System;
using System.Collections.Generic;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;

namespace Talrotro.Util.ExcelFormulaParser4.Factory
{
    public interface IExpressionTreeFactory
    {
        /// <summary>Makes the node class the type map gives for the interface.</summary>
        T Create<T>() where T : IBaseExpressionTreeMember;
    }

    /// <summary>
    /// Makes tree nodes from a map of node interface to class. A map may swap a class for a subclass
    /// of the default one (the parser fills the default class's members).
    /// </summary>
    public class ExcelExpressionTreeFactory : IExpressionTreeFactory
    {
        public static Dictionary<Type, Type> DefaultTypeMap
        {
            get
            {
                return new Dictionary<Type, Type>
                {
                    { typeof(IExcelExpression), typeof(ExcelExpression) },
                    { typeof(IFunction), typeof(Function) },
                    { typeof(IContainer), typeof(Container) },
                    { typeof(ICloseContainer), typeof(CloseContainer) },
                    { typeof(IDelimiter), typeof(Delimiter) },
                    { typeof(IOperator), typeof(Operator) },
                    { typeof(ISimpleOperand), typeof(SimpleOperand) },
                };
            }
        }

        public Dictionary<Type, Type> TypeMap { get; }

        public ExcelExpressionTreeFactory(Dictionary<Type, Type> typeMap)
        {
            TypeMap = typeMap;
        }

        public T Create<T>() where T : IBaseExpressionTreeMember
        {
            return (T)Activator.CreateInstance(TypeMap[typeof(T)]);
        }
    }
}
