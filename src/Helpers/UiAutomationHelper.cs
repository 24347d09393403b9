/*
 * Stamps automation identifiers onto the token hierarchy in one depth-first pass. Each function,
 * parameter, value and value part is numbered by its zero-based position among its siblings and
 * prefixed with its parent's identifier. Functions get "F.n" with no prefix, and the hierarchy
 * itself gets "H". For example, the second value of the first parameter of the third function is
 * "F.2,P.0,PV.1", and its first part is "F.2,P.0,PV.1,PVP.0". The function's id token adds ",FID",
 * and the parameter's id token adds ".PID".
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    using System.Linq;

    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

    public class UiAutomationHelper : IUiAutomationHelper
    {
        public void CreateAutomationIds(IUserActionContext context)
        {
            context.TokenHierarchy.AutomationId = "H";
            // Function numbers follow the order GetTokensOfType returns, so a change in that order
            // renumbers every identifier beneath.
            context.TokenHierarchy.GetTokensOfType<IFbFunctionToken>()
                .Select((f, i) => new { f, i })
                .ToList()
                .ForEach(anon => CreateAutomationIds(anon.f, anon.i));
        }

        private void CreateAutomationIds(IFbFunctionToken function, int index)
        {
            function.AutomationId = string.Format("F.{0}", index);
            function.FunctionIdToken.AutomationId = string.Format("{0},FID", function.AutomationId);
            function.Parameters.Select((p, i) => new { p, i })
                .ToList()
                .ForEach(anon => CreateAutomationIds(anon.p, anon.i, function.AutomationId));
        }

        private void CreateAutomationIds(IFbParameterToken parameter, int index, string parentAutomationId)
        {
            parameter.AutomationId = string.Format("{0},P.{1}", parentAutomationId, index);
            parameter.ParameterIdToken.AutomationId = string.Format("{0}.PID", parameter.AutomationId);
            parameter.Values.Select((pv, i) => new { pv, i })
                .ToList()
                .ForEach(anon => CreateAutomationIds(anon.pv, anon.i, parameter.AutomationId));
        }

        private void CreateAutomationIds(IFbParameterValueToken parameterValue, int index, string parentAutomationId)
        {
            parameterValue.AutomationId = string.Format("{0},PV.{1}", parentAutomationId, index);
            parameterValue.ValueParts.Select((pvp, i) => new { pvp, i })
                .ToList()
                .ForEach(anon => CreateAutomationIds(anon.pvp, anon.i, parameterValue.AutomationId));
        }

        private void CreateAutomationIds(IFbToken parameterValuePart, int index, string parentAutomationId)
        {
            parameterValuePart.AutomationId = string.Format("{0},PVP.{1}", parentAutomationId, index);
        }
    }
}
