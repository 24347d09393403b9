namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Formula text around function tokens, selected and edited on its own.
    /// </summary>
    public interface IFbTextBlockToken : IFbTextToken
    {
    }
}
