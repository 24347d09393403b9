/*
 * Prism aggregator event whose payload names a dialog kind as a ShowDialogEnum.
 */
using Talrotro.FunctionBuilder.UI.Enumerations;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class CloseDialogEvent: CompositePresentationEvent<ShowDialogEnum>
    {
    }
}
