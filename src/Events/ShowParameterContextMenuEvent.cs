/*
 * Prism aggregator event whose payload is an FbParameterTokenView view instance.
 */
using Talrotro.FunctionBuilder.UI.View;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class ShowParameterContextMenuEvent : CompositePresentationEvent<FbParameterTokenView>
    {
    }
}
