/*
 * Lists the four placement choices used by the adorner behavior code.
 */
namespace Talrotro.FunctionBuilder.UI.Behaviors.Adorner
{
    public enum AdornerPlacementEnum
    {
        Across,
        Inside,
        Outside,
        Absolute,
    }
}
