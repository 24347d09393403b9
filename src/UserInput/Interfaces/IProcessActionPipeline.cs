/*
 * Collects UserInputFunctionEnum steps through Enqueue, which Execute then processes.
 * ClearPipeline empties the pipeline and GetIsPipelineEmpty reports whether it is empty. Unity
 * injects the logger.
 */
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    public interface IProcessActionPipeline
    {
        [Dependency]
        IFbLogger Logger { get; set; }

        void Execute();
        void Enqueue(UserInputFunctionEnum userInputFunction);
        void ClearPipeline();
        bool GetIsPipelineEmpty();
    }
}
