/*
 * Decides which actions the token context menu offers, then asks for the menu to be shown. Append
 * and insert come from the prepend/append analyzer, and delete depends on whether the selection
 * sits in a parameter. The list is written into the event freight, and that same freight is then
 * published.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class ContextMenu : BaseUserActionProcessor
    {
        public override void UpdateContext( IUserActionContext context )
        {
            LogAndDebugWrite("ContextMenu");

            var freight = context.UserActionData.Freight as ShowTokenContextMenuEventFreight;
            // Any other freight type means the action was not a context-menu request, so nothing
            // is done.
            if( freight != null )
            {
                var appendResult = PrependAndAppendTokenAnalyzer.AnalyzeAppend(context);
                var prependResult = PrependAndAppendTokenAnalyzer.AnalyzePrepend(context);

                var enabledActions = new System.Collections.Generic.List<UserActionEnum>();
                if( appendResult != AppendResultEnum.None )
                    enabledActions.Add( UserActionEnum.AppendToken );

                if( prependResult != PrependResultEnum.None )
                    enabledActions.Add( UserActionEnum.InsertToken );

                var parameterTokenForSelected = context.SelectedToken as IFbParameterToken;
                var parameterValueTokenForSelected = context.SelectedToken as IFbParameterValueToken;
                // A token nested deeper, such as text inside a parameter, can be deleted through
                // the nearest enclosing parameter, found by walking up.
                if( parameterTokenForSelected == null && parameterValueTokenForSelected == null && context.SelectedToken != null )
                    parameterTokenForSelected = context.SelectedToken.SeekUp<IFbParameterToken>();
                if( parameterTokenForSelected != null || parameterValueTokenForSelected != null  )
                    enabledActions.Add( UserActionEnum.Delete );

                // With no enabled action the event is not published, so no menu appears.
                if( enabledActions.Any() )
                {
                    freight.EnabledActions = enabledActions.AsEnumerable();
                    EventAggregator.GetEvent<ShowTokenContextMenuEvent>().Publish( freight );
                }
            }
        }
    }
}
