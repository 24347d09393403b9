using Talrotro.FunctionBuilder.Common.Errors;

namespace Talrotro.FunctionBuilder.Metadata.Data
{
    /// <summary>A rule of the metadata that a function or parameter breaks.</summary>
    public class MetadataError
    {
        public MetadataError(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public ErrorInfo GetErrorInfo()
        {
            return new ErrorInfo(Description);
        }
    }
}
