/*
 * Prism aggregator event carrying a ShowDialogInfo payload that describes a dialog.
 */
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class ShowDialogEvent: CompositePresentationEvent<ShowDialogInfo>
    {
    }
}
