namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// An override id with its value, each either quoted or literal.
    /// </summary>
    public interface IFbOverrideToken : IFbToken
    {
        string OverrideId { get; set; }

        bool IsOverrideIdLiteral { get; set; }

        string OverrideValue { get; set; }

        bool IsOverrideValueLiteral { get; set; }
    }
}
