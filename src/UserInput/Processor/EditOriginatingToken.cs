using System.Linq;

using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Edit originating token:
	/// a parameter id selects its parameter, an optional named parameter with values selects its first value,
	/// otherwise the originating token is selected if it is selectable.
	/// </summary>
	public class EditOriginatingToken : BaseUserActionProcessor
	{
		[Dependency]
		public EditTokenValue EditTokenValue { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("EditOriginatingToken");

            if (context.OriginatingToken is IFbParameterIdToken parameterIdToken)
            {
                context.DoSelectToken(parameterIdToken.Parameter);
            }
            else if (context.OriginatingToken is IFbParameterToken parameterToken && !string.IsNullOrWhiteSpace(parameterToken.ParameterId) && !parameterToken.IsMandatory && parameterToken.Values.Any())
            {
                context.DoSelectToken(parameterToken.Values.First());
            }
            else if (context.OriginatingToken.IsSelectable)
            {
                context.DoSelectToken(context.OriginatingToken);
            }

            EditTokenValue.UpdateContext(context);
        }
	}
}
