using Talrotro.FunctionBuilder.Common.Logging;
using Unity;

namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    /// <summary>
    /// Base class for hint processors; Unity injects Logger, so a processor built without the
    /// container has a null Logger.
    /// </summary>
    public abstract class BaseHintProcessor
    {
        /// <summary>
        /// This service provide consistent logging services.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        [Dependency]
        public IFbLogger Logger { get; set; }

        protected void LogAndDebugWrite(string s)
        {
            Logger.GetLogger(this).Info(s);
        }
    }
}
