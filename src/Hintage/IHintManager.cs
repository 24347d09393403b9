/*
 * Generates a hint for the view-model state carried by the given context.
 */
namespace Talrotro.FunctionBuilder.UI.Hintage
{
    public interface IHintManager
    {
        void GenerateHint(IFunctionBuilderViewModelContext context);
    }
}
