/*
 * Evaluates an expression string, returning a bool and the result string through an out parameter.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public interface IExcelEvaluator
    {
        bool TryEvaluate(string expression, out string result);
    }
}
