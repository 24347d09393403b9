/*
 * Sets the context's save flag from the metadata of the function being edited, and leaves the flag
 * untouched when nothing is being edited.
 */
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class AnalyzeIsSaveEnabled : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("AnalyzeIsSaveEnabled");

            if (context.EditToken != null)
            {
                var functionData = MetadataHelper.GetFunctionData(context.EditToken);
                // A function without metadata gives no answer, so the earlier IsSaveEnabled value
                // stays in force.
                if (functionData.FunctionMetadata != null)
                    context.IsSaveEnabled = functionData.FunctionMetadata.GetIsSaveEnabled(functionData);
            }
        }
    }
}
