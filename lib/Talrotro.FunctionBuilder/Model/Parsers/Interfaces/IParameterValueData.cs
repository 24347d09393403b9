namespace Talrotro.FunctionBuilder.Model.Parsers.Interfaces
{
    /// <summary>
    /// One parameter value as the metadata checks see it; an external value may replace its text.
    /// </summary>
    public interface IParameterValueData
    {
        string StringValue { get; set; }
    }
}
