using Talrotro.FunctionBuilder.UI.Parser.ExpressionTree.Implementation;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Implementations;
using Talrotro.Util.ExcelFormulaParser4.ExpressionTree.Interfaces;
using Talrotro.Util.ExcelFormulaParser4.Factory;
using System;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.Parser.Factories
{
	/// <summary>
	/// This is an implementation of ExcelExpressionTreeFactory
	/// without any Excel file  knowledge or reading.
	/// 
	/// The Type Maps have been modified for the FB3 Formula Language
	/// </summary>
	public class TalrotroExcelExpressionTreeFactory : ExcelExpressionTreeFactory, IExpressionTreeFactory
	{
		private static Dictionary<Type, Type> GetTypeMap()
		{
			// Copies the default map so only the simple-operand entry changes and the shared
			// defaults stay as they are.
			var newTypeMap = new Dictionary<Type, Type>( DefaultTypeMap );
			// Every simple operand the tree builds becomes a TalrotroOperand, whose ParseInterior
			// splits its text into values and qualifiers.
			newTypeMap[ typeof( ISimpleOperand ) ] = typeof( TalrotroOperand );
			return newTypeMap;
		}

		public TalrotroExcelExpressionTreeFactory() : base( GetTypeMap() ) { }
	}

}
