/*
 * Declares one operation that updates a view-model context used for hinting.
 */
namespace Talrotro.FunctionBuilder.UI.Hintage
{
    public interface IHintProcessor
    {
        void UpdateContext(IFunctionBuilderViewModelContext context);
    }
}
