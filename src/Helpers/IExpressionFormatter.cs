/*
 * Turns a token hierarchy into text, either as an Excel expression or in a general format, and
 * also acts as a token dispatchee over a StringBuilder.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using System.Text;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public interface IExpressionFormatter : IFbTokenDispatchee<StringBuilder> 
    {
        string FormatAsExcelExpression(IFbTokenHierarchy token);
        string Format(IFbTokenHierarchy token);
    }
}
