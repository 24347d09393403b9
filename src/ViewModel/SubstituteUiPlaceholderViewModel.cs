/*
 * Empty view model with no members beyond what BaseViewModel provides.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class SubstituteUiPlaceholderViewModel : BaseViewModel
    {
    }
}
