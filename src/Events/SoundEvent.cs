/*
 * Prism aggregator event carrying a SoundEventEnum value to subscribers.
 */
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class SoundEvent: CompositePresentationEvent<SoundEventEnum>
    {
    }
}
