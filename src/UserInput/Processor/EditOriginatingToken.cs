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

            // The text of a value stands for the nearest selectable token above it.
            var originatingToken = context.OriginatingToken.SeekUp<IFbToken>(t => t.IsSelectable || t is IFbParameterIdToken);
            if (originatingToken is IFbParameterIdToken parameterIdToken)
            {
                context.DoSelectToken(parameterIdToken.Parameter);
            }
            else if (originatingToken is IFbParameterToken parameterToken && !string.IsNullOrWhiteSpace(parameterToken.ParameterId) && !parameterToken.IsMandatory && parameterToken.Values.Any())
            {
                context.DoSelectToken(parameterToken.Values.First());
            }
            else if (originatingToken != null)
            {
                context.DoSelectToken(originatingToken);
            }

            EditTokenValue.UpdateContext(context);
        }
	}
}
