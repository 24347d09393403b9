namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    using System;
    using System.Linq;
    using Talrotro.FunctionBuilder.Common.Logging;
    using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
    using Talrotro.FunctionBuilder.UI.Data;
    using Talrotro.FunctionBuilder.UI.Enumerations;
    using Talrotro.FunctionBuilder.UI.Helpers;
    using Talrotro.FunctionBuilder.UI.Interfaces;
    using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using Unity;

    /// <summary>
    /// Base class for FunctionBuilderUI user action processors
    /// </summary>
    public abstract class BaseUserActionProcessor
    {
        /// <summary>
        /// Unity container
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Gets or sets intance of IFbLogger
        /// </summary>
        [Dependency]
        public IFbLogger Logger { get; set; }

        /// <summary>
        /// Gets or sets instance of IFunctionBuilderMetadata
        /// </summary>
        [Dependency]
        public IFunctionBuilderMetadata Metadata { get; set; }

        /// <summary>
        /// Gets or sets instance of MetadataHelper
        /// </summary>
        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        /// <summary>
        /// Gets or sets instance of Helper
        /// </summary>
        [Dependency]
        public IUserActionProcessorHelper Helper { get; set; }

        /// <summary>
        /// Gets or sets instance of EditCancellation
        /// </summary>
        [Dependency]
        public EditCancellationDataHolder EditCancellation { get; set; }

        /// <summary>
        /// Gets or sets instance of EventAggregator
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Gets or sets instance of Autocomplete
        /// </summary>
        [Dependency]
        public IAutocomplete Autocomplete { get; set; }
        /// <summary>
        /// Gives the processor functions that are queued for each user action and input mode.
        /// </summary>
        [Dependency]
        public DispatcherFunctionProvider FunctionProvider { get; set; }
        [Dependency]
        public IPrependAndAppendTokenAnalyzer PrependAndAppendTokenAnalyzer { get; set; }

        /// <summary>
        /// Performs action corresponding to UserActionEnum
        /// </summary>
        /// <param name="context">Context</param>
        public abstract void UpdateContext(IUserActionContext context);

        /// <summary>
        /// Repopulates action pipeline, stops current pipeline and renews the context for specified action
        /// </summary>
        /// <param name="action">Action to become new context action</param>
        /// <param name="context">User action context</param>
        protected void ReinitializeContextForAction(UserActionEnum action, IUserActionContext context)
        {
            // The current pipeline stops first, and then the functions for the new action are
            // queued.
            context.StopPipeline();
            if (FunctionProvider.TryGetFunctions(action, context.UserInputMode, out UserInputFunctionEnum[] functions))
            {
                context.UserActionData.UserAction = action;
                functions.ToList().ForEach(f => context.ActionPipeline.Enqueue(f));
            }
            else
            {
                // An action with no functions for the current mode is treated as a programming
                // error, so an exception is thrown here.
                throw new ApplicationException($"Can't reinitialize context for action {action}");
            }
        }

        /// <summary>
        /// Logs string
        /// </summary>
        /// <param name="s">String to be written</param>
        protected void LogAndDebugWrite(string s)
        {
            // Logs at Info level under the logger of the concrete processor type.
            this.Logger.GetLogger(this).Info(s);
        }
    }
}
