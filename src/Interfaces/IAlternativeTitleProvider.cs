/*
 * Supplies a title string through a single parameterless method.
 */
namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IAlternativeTitleProvider
    {
        string GetTitle();
    }
}
