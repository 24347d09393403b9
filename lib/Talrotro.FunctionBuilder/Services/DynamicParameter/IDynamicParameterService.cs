using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Services.DynamicParameter
{
    /// <summary>Loads the optional parameters of a function that are not fixed in its metadata.</summary>
    public interface IDynamicParameterService
    {
        /// <summary>Adds to the function the optional parameters that go with <paramref name="value"/> (null: those known without one).</summary>
        void GetParameterMetadata(IFunctionMetadata functionMetadata, string value);
    }
}
