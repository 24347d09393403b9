using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Processor;
using Unity;
using System.Linq;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    /// <summary>
    /// Handles a cancel request. With unchanged text it leaves the builder entirely; otherwise it
    /// restores the saved state, reselects, tidies empty literals and finally hands over to
    /// EditTokenValue.
    /// </summary>
    public class CancelEdit : BaseUserActionProcessor
    {
        [Dependency]
        public EditTokenValue EditTokenValue { get; set; }

        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("CancelEdit");

            // Both the edit token and the saved cancellation data are needed; without saved data
            // there is nothing to compare or restore, so only the literal tidy-up and final steps
            // run.
            if (context.EditToken != null && EditCancellation.Data != null)
            {
                // This does a 'true' cancel unless the parameter token is in edit and the user has made changes in this edit,
                // in which case the edit is always 'cancelled' (though may keep/restore changes), returning to the clean state.
                // Write a simple string compare on the edited token text and the cancellation text.
                //
                if (string.Equals(context.EditToken.Text ?? string.Empty, EditCancellation.Data.Text ?? string.Empty)
                    && !context.AutocompleteContext.IsShowingSubpanel)
                {
                    // Remaining queued actions are dropped first so the abandon and exit run next,
                    // in that order; the return skips the restore and tidy-up below.
                    context.StopPipeline();
                    context.ActionPipeline.Enqueue(UserInputFunctionEnum.AbandonEditToTarget);
                    context.ActionPipeline.Enqueue(UserInputFunctionEnum.ExitFunctionBuilder);
                    return;
                }
                else
                {
                    // Restore the edit token ID text to the save value.
                    // (N.B. previous equality test uses LiteralParameterValue which doesn't consider PlaceholderText)
                    context.EditToken.Text = EditCancellation.Data.Text;

                    // We do have placeholders for all optional ID parameters, where we need to start editing from the parameter
                    // not the placeholder value which is just a UI surrogate
                    //
                    if (context.SelectedToken is IFbParameterIdToken idToken)
                        context.DoSelectToken(idToken.Parameter);

                    // Restore placeholder on a value token.
                    //
                    if (context.SelectedToken is IFbParameterValueToken valToken)
                    {
                        // The placeholder flag is restored alongside the text so an untouched
                        // optional value shows its placeholder again rather than empty text.
                        valToken.IsPlaceholderValue = EditCancellation.Data.IsPlaceholderValue;

                        // Restore selection when cancelling out of edit -- the previous was not necessarily 'fix'-ed
                        context.DoSelectToken(valToken.Parameter.IsSupportsMultiValue ? (IFbToken)valToken : valToken.Parameter);
                    }
                }
            }

            // Edit and select text blocks (literals)
            if (context.SelectedToken is IFbTextBlockToken textBlockToken)
            {
                // Reselecting the literal itself keeps the selection on it even when the steps
                // above moved it to a parameter.
                context.DoSelectToken(textBlockToken);

                // If we cancelled out of a pre-existing literal token, we need to do some clean up to remove
                // or adjust empty literal tokens i.e. ones that would otherwise display as two adjacent empty fields...
                //
                if (string.IsNullOrWhiteSpace(textBlockToken.Text))
                {
                    //...1) alongside a mandatory parameter -- error on the empty so that the begin edit
                    //     trigger tagging happens to show a tooltip on MouseOver -- see FbTokenEditor.cs
                    //     'context.IsInEditMode && )context.EditToken.ContainsPoint(worldToView.Transform(eventArgs.Position))'
                    //
                    // Select and edit back to the mandatory parameter.
                    //
                    if ((textBlockToken.GetSelectable(FbTokenDirectionEnum.Left)) != null)
                    {
                        // A selectable token to the left means a neighbour to return to;
                        // EditPrecedingSibling takes over and the rest of this method, including
                        // EditTokenValue, is skipped.
                        var editProcessor = Container.Resolve<EditPrecedingSibling>();
                        editProcessor.UpdateContext(context);
                        return;
                    }
                    //...2) within optional argument space -- remove the empty, i.e. an edit abandon.
                    // Move along and into the argument list.
                    else
                    {
                        // With nothing selectable on the left, editing moves forward instead;
                        // again the remaining steps are skipped.
                        var editProcessor = Container.Resolve<EditFollowingSibling>();
                        editProcessor.UpdateContext(context);
                        return;
                    }
                }
                else
                {
                    // A non-empty literal gets a fresh identifier, so anything keyed on the old
                    // identifier no longer matches it.
                    textBlockToken.UniqueIdentifier = System.Guid.NewGuid();
                }
            }

            // An open suggestion panel is set inactive, not closed, when the cancel falls through
            // to here.
            if (context.CurrentAutocompleteDisplay != AutocompleteDisplayEnum.AcInactive)
                context.AutocompleteActions.Add(new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ShowInactive });

            // Every path that does not return early ends by running EditTokenValue on the same
            // context.
            EditTokenValue.UpdateContext(context);
        }
    }
}
