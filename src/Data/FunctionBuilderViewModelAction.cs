/*
 * Pairs a view-model action code with an optional text argument.
 */
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Data
{
    public class FunctionBuilderViewModelAction
    {
        public ViewModelActionEnum Action { get; set; }
        public string Text { get; set; }
    }
}
