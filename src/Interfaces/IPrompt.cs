/*
 * A prompt that is initialized, updated from a view-model context, and has a switch for showing
 * the hint.
 */
using Talrotro.FunctionBuilder.UI.Hintage;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IPrompt
    {
        void Initialize();
        void Update(IFunctionBuilderViewModelContext context);
        bool DoShowHint { get; set; }
    }
}
