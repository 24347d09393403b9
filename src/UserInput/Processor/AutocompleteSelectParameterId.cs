/*
 * Applies an autocomplete pick to a parameter id token and then moves editing on. UpdateContext
 * writes a UseKey id into the token and the context and refreshes the parameter's value-count and
 * quote settings from metadata. It also trims extra values from single-value parameters. It then
 * hands off to a sibling processor for parameters that take no value, or edits the first value;
 * Proceed covers cases where no selection applies. EditToken saves the edited text in
 * EditCancellation, which the next pick compares against.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    using System.Linq;
    using Talrotro.FunctionBuilder.Common.Enumerations;
    using Talrotro.FunctionBuilder.Common.Tuples;
    using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.UI.Data;
    using Talrotro.FunctionBuilder.UI.Enumerations;
    using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
    using Unity;

    /// <summary>
    /// Implements method for UpdateContext corresponding to UserActionEnum.AutocompleteSelectParameterId
    /// </summary>
    public class AutocompleteSelectParameterId : BaseUserActionProcessor
    {
        /// <summary>
        /// Gets or sets EditOrCreateFollowingSibling processor
        /// </summary>
        [Dependency]
        public EditOrCreateFollowingSibling EditOrCreateFollowingSibling { get; set; }

        /// <summary>
        /// Gets or sets EditOrCreatePrecedingSibling processor
        /// </summary>
        [Dependency]
        public EditOrCreatePrecedingSibling EditOrCreatePrecedingSibling { get; set; }

        /// <summary>
        /// Executes corresponding to UserActionEnum operation
        /// </summary>
        /// <param name="context">Context</param>
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite(@"AutocompleteSelectParameterId");

            // Any other kind of edit token makes this action do nothing.
            if (context.EditToken is IFbParameterIdToken parameterIdToken)
            {
                if (context.AutocompleteContext.IsLiteralValueEditorSelected)
                {
                    // With the literal value editor selected, editing moves on and the selection
                    // is not applied to the id.
                    Proceed(parameterIdToken, context);
                    return;
                }

                // The Update action carries only the edit token, not the typed text.
                context.AutocompleteActionOnSelect =
                    Autocomplete.GetActionOnSelect(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.Update,
                            Token = context.EditToken
                        },
                        context);

                // Without a selection, editing moves on through Proceed; a selection that is not
                // UseKey, or has empty text, falls through and changes nothing.
                if (context.AutocompleteActionOnSelect != null && context.AutocompleteActionOnSelect.Selection != null
                    && context.EditToken != null)
                {
                    // apply text value
                    string text = context.AutocompleteActionOnSelect.Selection.AltValue ?? context.AutocompleteActionOnSelect.Selection.Key;

                    if (context.AutocompleteActionOnSelect.Selection.Action == KeyDescriptionActionEnum.UseKey
                        && !string.IsNullOrEmpty(text))
                    {
                        parameterIdToken.Text = text;
                        context.OptionalParameterId = text;

                        // update parameter properties
                        if (context.FunctionToken != null
                            && this.Metadata.TryGetMetadata(context.FunctionToken.FunctionId, parameterIdToken.Text, out var functionMetadata, out var parameterMetadata, false))
                        {
                            // MaxValueCount 3 gives multi-value, 1 gives a single value, and 0
                            // marks a parameter that takes no value.
                            parameterIdToken.Parameter.IsSupportsMultiValue = parameterMetadata.MaxValueCount > 1;
                            parameterIdToken.Parameter.IsSupportsNoValue = parameterMetadata.MaxValueCount == 0;
                            parameterIdToken.Parameter.QuoteMode = parameterMetadata.QuoteMode;
                        }

                        // An absent CurrentValue becomes an empty string; this is also the text
                        // that may overwrite the first value below.
                        var currentValue = context.AutocompleteActionOnSelect.CurrentValue ?? string.Empty;
                        context.OptionalParameterValue = currentValue;

                        // A parameter that already has a type keeps it; only Undefined is set from
                        // the selection's IsOverride flag.
                        if (parameterIdToken.Parameter.ParameterType == FbParameterTypeEnum.Undefined)
                        {
                            parameterIdToken.Parameter.ParameterType =
                                context.AutocompleteActionOnSelect.Selection.IsOverride
                                    ? FbParameterTypeEnum.Override
                                    : FbParameterTypeEnum.Function;
                        }

                        // Remove all values that were added incidentally by <Override>Item;
                        if (parameterIdToken.Parameter.IsSupportsMultiValue == false)
                        {
                            // Keeps the first value; ToList snapshots the rest before they are
                            // removed.
                            parameterIdToken.Parameter.Values.Skip(1).ToList()
                                .ForEach(pv => parameterIdToken.Parameter.Remove(pv));
                        }

                        // Portfolio("Id" selected via autocomplete
                        if (parameterIdToken.Parameter.IsSupportsNoValue)
                        {
                            // There is no value to edit, so editing moves to a neighbouring
                            // parameter.
                            EditOrCreateSibling(context);
                            return;
                        }

                        var parameterValueToken = parameterIdToken.Parameter.Values.FirstOrDefault();
                        if (parameterValueToken != null)
                        {
                            // Overwrites the first text only for single-value parameters, and only
                            // when saved edit data exists whose Text differs from the selected id.
                            if (parameterValueToken.Parameter.IsSupportsMultiValue == false
                                && EditCancellation.Data != null && text != EditCancellation.Data.Text)
                            {
                                parameterValueToken.GetFirstFbTextToken().Text = currentValue;
                            }

                            EditToken(context, parameterValueToken);
                        }

                        // Returns whether or not a value token exists; without one, nothing is
                        // edited.
                        return;
                    }
                }
                else
                {
                    Proceed(parameterIdToken, context);
                }
            }
        }

        /// <summary>
        /// Moves on without applying a selection. A non-blank id edits the parameter's first value
        /// whatever the id text is, and does nothing if there are no values. A blank id goes to a
        /// sibling.
        /// </summary>
        private void Proceed(IFbParameterIdToken parameterIdToken, IUserActionContext context)
        {
            if (!string.IsNullOrWhiteSpace(parameterIdToken.Text))
            {
                // If text is specified and matches one of values - edit it
                IFbParameterValueToken parameterValueToken = parameterIdToken.Parameter.Values.FirstOrDefault();
                if (parameterValueToken != null)
                {
                    EditToken(context, parameterValueToken);
                }
            }
            else
            {
                // if text is empty - proceed to next token
                EditOrCreateSibling(context);
            }
        }

        /// <summary>
        /// ShiftTab goes to the preceding sibling and any other action to the following one; the
        /// injected processor runs within this call on the same context.
        /// </summary>
        private void EditOrCreateSibling(IUserActionContext context)
        {
            if (context.UserActionData.UserAction == UserActionEnum.ShiftTab)
            {
                this.EditOrCreatePrecedingSibling.UpdateContext(context);
            }
            else
            {
                this.EditOrCreateFollowingSibling.UpdateContext(context);
            }
        }
        
        /// <summary>
        /// Selects the value token, edits its first text token, and saves the edit token's text and
        /// parameter id for a later pick to compare against. It then queues EditContextChanged
        /// carrying the value token.
        /// </summary>
        private void EditToken(IUserActionContext context, IFbParameterValueToken parameterValueToken)
        {
            context.DoSelectToken(parameterValueToken);
            context.DoEditToken(parameterValueToken.GetFirstFbTextToken());
            EditCancellation.Data = new EditCancellationData
                                        {
                                            Text = context.EditToken.Text, 
                                            ParameterId = parameterValueToken.Parameter.ParameterId
                                        };
            context.AutocompleteActions.Add(
                new AutocompleteViewModelAction
                {
                    Action = AutocompleteViewModelActionEnum.EditContextChanged, 
                    Token = parameterValueToken
                });
        }

        /// <summary>
        /// Like EditToken but only selects: the edit token and the saved edit data are left
        /// unchanged.
        /// </summary>
        private void SelectToken(IUserActionContext context, IFbParameterValueToken parameterValueToken)
        {
            context.DoSelectToken(parameterValueToken);
            context.AutocompleteActions.Add(
                new AutocompleteViewModelAction
                    {
                        Action = AutocompleteViewModelActionEnum.EditContextChanged, 
                        Token = parameterValueToken
                    });
        }
    }
}
