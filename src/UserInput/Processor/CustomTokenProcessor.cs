/*
 * Looks up, in function metadata, a custom processor name for the parameter the selection belongs
 * to, resolves the processor from the container by that name, and runs it on the same context. A
 * selected value token is mapped to its parameter. A parameter without an id falls back to the
 * context's OptionalParameterId.
 */
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	public class CustomTokenProcessor : BaseUserActionProcessor
	{
		public const string NameOfFunctionIdProcessor = "FunctionIdProcessor";
		public const string NameOfUnknownOptionalParameterProcessor = "UnknownOptionalParameterHintProcessor";

		public override void UpdateContext(IUserActionContext context)
		{
            LogAndDebugWrite("CustomTokenProcessor");

            // Without a function token there is no function id for the metadata lookup, so nothing
            // is done.
            if (context.FunctionToken != null)
			{
                string customProcessorName = null;
                if (context.SelectedToken != null)
				{
					var target = context.SelectedToken as IFbParameterToken;
					if (context.SelectedToken is IFbParameterValueToken v)
					{
						target = v.Parameter;
					}
					if (target != null)
					{
						var parameterId = target.ParameterId ?? context.OptionalParameterId;
						// A blank id, a failed lookup or a blank processor name leaves
						// customProcessorName null, and nothing further runs.
						if (!string.IsNullOrWhiteSpace(parameterId) && Metadata.TryGetMetadata(context.FunctionToken.FunctionId, parameterId, out IFunctionMetadata functionMetadata, out IParameterMetadata parameterMetadata, false) && !string.IsNullOrWhiteSpace(parameterMetadata.CustomTokenProcessorName))
						{
							customProcessorName = parameterMetadata.CustomTokenProcessorName;
						}
					}
				}

				if (customProcessorName != null)
				{
					BaseUserActionProcessor processor = null;
					// A name the container cannot resolve is logged and the method returns, so the
					// exception does not leave this processor.
					try
					{
						processor = Container.Resolve<BaseUserActionProcessor>(customProcessorName);
					}
					catch (System.Exception e)
					{
						Logger.GetLogger(this).ErrorException($"Can't resolve CustomTokenProcessorName {customProcessorName}", e);
						return;
					}

					if (processor != null)
					{
						processor.UpdateContext(context);
					}
				}
			}
		}
	}
}
