/*
 * Prism aggregator event carrying an IFbTokenHierarchy payload to its subscribers.
 */
using Talrotro.FunctionBuilder.Model.DataModel;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class InitializeFunctionBuilderEvent : CompositePresentationEvent<IFbTokenHierarchy>
    {
    }
}
