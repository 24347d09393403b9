using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Punctuation between parts, made by UpdatePunctuation; the formula text ignores it.
    /// </summary>
    public interface IFbLiteralToken : IFbToken
    {
        FbLiteralTokenValueEnum LiteralTokenValue { get; set; }
    }
}
