/*
 * Parses an expression string into a token hierarchy; the hosting app is Excel when omitted.
 */
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public interface IExpressionParser
    {
        IFbTokenHierarchy Parse(string expressionString, HostingAppEnum hostingApp = HostingAppEnum.Excel);
    }
}
