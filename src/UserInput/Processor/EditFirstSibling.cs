/*
 * Selects the first selectable sibling of the selected token and starts editing it through the
 * injected EditTokenValue. With no selection, or no such sibling, the context is left unchanged.
 */
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class EditFirstSibling : BaseUserActionProcessor
	{
		[Dependency]
		public EditTokenValue EditTokenValue { get; set; }
		
		public override void UpdateContext(IUserActionContext context)
		{
			LogAndDebugWrite("EditFirstSibling");
			if (context.SelectedToken != null)
			{
				var token = context.SelectedToken.GetSelectable(FbTokenDirectionEnum.FirstSibling);
				if (token != null)
				{
					context.DoSelectToken(token);
					EditTokenValue.UpdateContext(context);
				}
			}
		}
	}
}
