using System;

namespace Talrotro.FunctionBuilder.Common.Exceptions
{
    /// <summary>The function cannot be written in the chosen output format; the message is shown to the user.</summary>
    public class FormatExpressionFailedException : Exception
    {
        public FormatExpressionFailedException(string message)
            : base(message)
        {
        }

        public int CurrentlySelectedFormatNumber { get; set; }
    }
}
