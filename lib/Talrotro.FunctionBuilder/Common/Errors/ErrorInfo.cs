namespace Talrotro.FunctionBuilder.Common.Errors
{
    /// <summary>One error found on a function or parameter, as the token view models show it.</summary>
    public class ErrorInfo
    {
        public ErrorInfo(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
