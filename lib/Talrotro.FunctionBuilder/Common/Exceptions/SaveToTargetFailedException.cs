using System;

namespace Talrotro.FunctionBuilder.Common.Exceptions
{
    /// <summary>The host could not write the function to its target; the message is shown to the user.</summary>
    public class SaveToTargetFailedException : Exception
    {
        public SaveToTargetFailedException(string message)
            : base(message)
        {
        }
    }
}
