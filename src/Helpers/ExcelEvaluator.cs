/*
 * Reports every expression as evaluated successfully, always returning an empty result string.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public class ExcelEvaluator : IExcelEvaluator
    {
        public bool TryEvaluate(string expression, out string result)
        {
            result = string.Empty;

            return true;
        }
    }
}
