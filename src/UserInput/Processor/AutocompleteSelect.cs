/*
 * Applies the item a user picks from the autocomplete list to the token being edited.
 * UpdateContext does nothing when the list is inactive. When the edited text is an external value
 * reference, it only syncs the token's literal flag and stops. Otherwise it fetches the
 * selection's action from Autocomplete and runs three steps in order: selection, overrides,
 * format. The selection step writes the chosen key or a computed date into the edit token, or
 * queues a dialog action. The shared isPipelineStopped flag lets a selection that stopped the
 * pipeline skip the last two steps.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    using System;
    using System.Linq;
    using Talrotro.FunctionBuilder.Common.Enumerations;
    using Talrotro.FunctionBuilder.Common.Tuples;
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.Metadata.Enumerations;
    using Talrotro.FunctionBuilder.Metadata.Parsers;
    using Talrotro.FunctionBuilder.UI.Data;
    using Talrotro.FunctionBuilder.UI.Enumerations;
    using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
    using Unity;

    /// <summary>
    /// Implements method for UpdateContext corresponding to UserActionEnum.AutocompleteSelect
    /// </summary>
    public class AutocompleteSelect : BaseUserActionProcessor
    {
        /// <summary>
        /// Gets or sets reference to External Value Reference parser
        /// </summary>
        [Dependency]
        public IExternalValueReferenceParser ExternalValueReferenceParser { get; set; }

        /// <summary>
        /// Set by StopPipeline and cleared before each selection step, so UpdateContext can tell
        /// whether that step ended the pipeline; it lives on the instance, so a run that did not
        /// clear it would see the previous run's value.
        /// </summary>
        private bool isPipelineStopped;

        /// <summary>
        /// Executes corresponding to UserActionEnum operation
        /// </summary>
        /// <param name="context">Context</param>
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite(@"AutocompleteSelect");
            // With no active list there is no selection to apply, so the action ends here.
            if (context.CurrentAutocompleteDisplay == AutocompleteDisplayEnum.AcInactive)
            {
                return;
            }

            // A true result means the text was taken as an external value reference: the literal
            // flag has already been set, and the list selection is not applied over the typed
            // text.
            if (context.EditToken == null || SetIsLiteralIfTextIsExcelRefOrRange(context))
            {
                return;
            }

            // The Update action carries the typed text and the edit token. The returned object
            // holds the Selection, Overrides, FormatString and FieldDataType read by the steps
            // below, and each step checks it for null.
            context.AutocompleteActionOnSelect =
                Autocomplete.GetActionOnSelect(
                    new AutocompleteViewModelAction
                    {
                        Action = AutocompleteViewModelActionEnum.Update,
                        Text = context.UserActionData.Text,
                        Token = context.EditToken
                    },
                    context);

            // Order matters: the selection may stop the pipeline, which skips overrides and
            // format, or add ShowInactive, and overrides then add ShowInactive only when it is
            // not already queued.
            isPipelineStopped = false;
            ProcessSelection(context);
            if (isPipelineStopped)
            {
                return;
            }

            // Also runs when the selection wrote nothing, for example a UseKey item with empty
            // text, or after a GetToday date was written.
            ProcessOverrides(context);
            // Runs last, so the format is also stamped after GetToday or GetYesterday wrote a
            // date.
            ProcessFormat(context);
        }

        /// <summary>
        /// Returns true only when the edit token text is non-blank, the token is a parameter id
        /// token or sits directly in a parameter value token whose parameter uses NoQuote, and the
        /// parser reports the text as an external value reference; on the way, IsValueLiteral on
        /// that token is made to match the parser result.
        /// </summary>
        private bool SetIsLiteralIfTextIsExcelRefOrRange(IUserActionContext context)
        {
            if (context.EditToken != null && !string.IsNullOrWhiteSpace(context.EditToken.Text))
            {
                var parameterValueToken = context.EditToken as IFbParameterIdToken;
                var idToken = context.EditToken.Parent as IFbParameterValueToken;

                // For a parent parameter with any QuoteMode but NoQuote, no reference check is
                // made and the literal flag is left alone, so the selection goes ahead.
                if (idToken != null && idToken.Parameter.QuoteMode != QuoteModeEnum.NoQuote)
                {
                    return false;
                }

                var isExcelRef = false;
                if (parameterValueToken != null || idToken != null)
                {
                    isExcelRef = ExternalValueReferenceParser.GetIsExternalValueReference(context.EditToken.Text);
                    // When the edit token is itself an id token, its flag is the one synced, and
                    // the parent is not touched even if it is a value token.
                    if (parameterValueToken != null)
                    {
                        // The flag is written only when it differs, so in effect it ends up equal
                        // to isExcelRef.
                        if (isExcelRef && !parameterValueToken.IsValueLiteral)
                        {
                            parameterValueToken.IsValueLiteral = true;
                        }
                        else if (!isExcelRef && parameterValueToken.IsValueLiteral)
                        {
                            parameterValueToken.IsValueLiteral = false;
                        }
                    }
                    else
                    {
                        if (isExcelRef && !idToken.IsValueLiteral)
                        {
                            idToken.IsValueLiteral = true;
                        }
                        else if (!isExcelRef && idToken.IsValueLiteral)
                        {
                            idToken.IsValueLiteral = false;
                        }
                    }
                }

                // False when neither cast matched, since isExcelRef then keeps its initial value.
                return isExcelRef;
            }
            return false;
        }

        /// <summary>
        /// Chooses the text to apply, then routes it: UseKey and UseKeyAndOverrideAction with
        /// non-empty text write the key; every other case goes through the switch.
        /// </summary>
        private void ProcessSelection(IUserActionContext context)
        {
            if (context.AutocompleteActionOnSelect == null || context.AutocompleteActionOnSelect.Selection == null)
            {
                return;
            }

            // AltValue wins only when it is non-empty; an empty AltValue with a Key of abc yields
            // abc.
            var text = !string.IsNullOrEmpty(context.AutocompleteActionOnSelect.Selection.AltValue)
                ? context.AutocompleteActionOnSelect.Selection.AltValue
                : context.AutocompleteActionOnSelect.Selection.Key;

            // apply text value
            if (context.AutocompleteActionOnSelect.Selection.Action == KeyDescriptionActionEnum.UseKey
                || context.AutocompleteActionOnSelect.Selection.Action == KeyDescriptionActionEnum.UseKeyAndOverrideAction)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    ProcessUseKeySelection(context, text);
                    return;
                }
            }

            // A UseKey item whose AltValue and Key are both empty also lands here; the switch has
            // no case for it, so nothing is written and the pipeline goes on to overrides and
            // format.
            ProcessActionSelection(context, text);
        }

        /// <summary>
        /// Writes the chosen text into the edit token and trims the enclosing value token down to
        /// that token. It then either stops the pipeline or queues ShowInactive.
        /// </summary>
        private void ProcessUseKeySelection(IUserActionContext context, string text)
        {
            // Without a function token the selection is dropped after a warning. The pipeline is
            // not stopped, so format still runs, while overrides return at once on the same null.
            if (context.FunctionToken == null)
            {
                Logger.GetLogger(this)
                    .Warn(@"SelectFunctionId: context.FunctionToken is null");

                return;
            }

            var originalText = context.EditToken.Text;
            // Null when the edit token is not directly inside a parameter value token; the
            // value-part cleanup and the special case are then skipped.
            var parameterValueToken = context.EditToken.Parent as IFbParameterValueToken;

            // handle the condition where:
            // * parameter value editor is in multi-mode
            // * user hasn't typed any value yet
            // * user clicks a dropdown item
            // * the variable name stays as Var1 - it doesn't become GridProperty13 - even though the value is populated
            if (parameterValueToken != null
                && context.UserInputMode == UserInputModeEnum.EditMultiValueParameterValue
                && string.IsNullOrWhiteSpace(originalText)
                && parameterValueToken.Parameter.Values.First() != parameterValueToken)
            {
                // Returns without writing the text or queuing ShowInactive; the check spares the
                // parameter's first value, so that value still takes the selection.
                return;
            }

            context.EditToken.Text = text;
            if (parameterValueToken != null)
            {
                // ToList snapshots the other parts before removal, so Remove does not alter the
                // sequence being enumerated; afterwards the edit token is the value's only part.
                parameterValueToken.ValueParts.Where(pt => pt != context.EditToken).ToList()
                    .ForEach(pt => parameterValueToken.Remove(pt));
                // The literal flag now follows the selected item, not the earlier reference check.
                parameterValueToken.IsValueLiteral = context.AutocompleteActionOnSelect.Selection.IsValueLiteral;

                ProcessUseKeySelectionSpecialCase(context, text, parameterValueToken);
            }

            // Compares the original text with the one just written. For the override variant, a
            // real change stops the pipeline and skips ShowInactive, while an unchanged text ends
            // like a plain UseKey.
            if (context.AutocompleteActionOnSelect.Selection.Action == KeyDescriptionActionEnum.UseKeyAndOverrideAction
                && !string.Equals(originalText, context.EditToken.Text))
            {
                StopPipeline(context);
                return;
            }

            // Queued here, so ProcessOverrides will not add a second one.
            context.AutocompleteActions.Add(
                new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ShowInactive });
        }

        /// <summary>
        /// When the parameter's values come from the TimeZone provider and the selected item has a
        /// Category, creates a Group parameter with the category as its value. It inserts that
        /// parameter into the function and moves editing to the new value's first text token.
        /// </summary>
        private void ProcessUseKeySelectionSpecialCase(IUserActionContext context, string text, IFbParameterValueToken parameterValueToken)
        {
            // The metadata outputs are read only under success, which guards every use below.
            bool success = this.Metadata.TryGetMetadata(parameterValueToken.Function.FunctionId, parameterValueToken.Parameter.ParameterId, out var functionMetadata, out var parameterMetadata, false);

            if (success && !string.IsNullOrWhiteSpace(context.AutocompleteActionOnSelect.Selection.Category))
            {
                // Matched by comparing the provider name string with the enum member's name.
                if (parameterMetadata.AsyncValuesServiceProviderName == SetProviderServices.TimeZone.ToString())
                {
                    // Only a parameter whose Id is exactly Group is used; without one, nothing is
                    // added.
                    var groupParameterMetadata = functionMetadata.Parameters.FirstOrDefault(p => p.Id == "Group");
                    if (groupParameterMetadata != null)
                    {
                        var newParameterToken = Helper.CreateParameterToken(functionMetadata, groupParameterMetadata);
                        newParameterToken.SetStringValue(context.AutocompleteActionOnSelect.Selection.Category);
                        parameterValueToken.Function.InsertNewParameter(newParameterToken);
                        // Editing moves only when the new parameter has a first value holding a
                        // text token, so the edit target is never a missing token.
                        if (newParameterToken.Values.Any() && newParameterToken.Values.First().ValueParts.OfType<IFbTextToken>().Any())
                        {
                            context.DoSelectToken(newParameterToken.Values.First());
                            context.DoEditToken(newParameterToken.Values.First().ValueParts.OfType<IFbTextToken>().First());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles non-key actions. Dialog cases queue a view action and stop the pipeline.
        /// GetToday and GetYesterday only write a date and let overrides and format run. The two
        /// period-start cases write a date and stop. An action with no case does nothing.
        /// </summary>
        private void ProcessActionSelection(IUserActionContext context, string text)
        {
            switch (context.AutocompleteActionOnSelect.Selection.Action)
            {
                case KeyDescriptionActionEnum.DatePattern:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowDateSelection
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.CalendarPattern:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowCalendar
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.GetToday:
                    // ToShortDateString uses the current culture's short date pattern, so the
                    // written text depends on machine settings.
                    context.EditToken.Text = DateTime.Now.ToShortDateString();
                    break;

                case KeyDescriptionActionEnum.GetYesterday:
                    // AddDays(-1) crosses month and year boundaries on its own.
                    context.EditToken.Text = DateTime.Now.AddDays(-1).ToShortDateString();
                    break;

                case KeyDescriptionActionEnum.GetPreviousMonthStart:
                    var previousMonthStart = DateTime.Now.AddMonths(-1);
                    // Day is forced to 1 after stepping back a month, and the year comes from the
                    // shifted date, so a run in January yields the first of December of the prior
                    // year.
                    previousMonthStart = new DateTime(previousMonthStart.Year, previousMonthStart.Month, 1);
                    context.EditToken.Text = previousMonthStart.ToShortDateString();
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.GetPreviousYearStart:
                    var previousYearStart = DateTime.Now.AddYears(-1);
                    // Stepping back a year and fixing month and day to 1 gives the first day of
                    // the previous year.
                    previousYearStart = new DateTime(previousYearStart.Year, 1, 1);
                    context.EditToken.Text = previousYearStart.ToShortDateString();
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.PickDateFromCalendar:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowPickFromCalendar
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.OpenTypeAHelp:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowTypeADate
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.OpenCalendaOrPeriodHelp:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowCalendarOrFiscalPeriod
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.OpenRelativeToTodayHelp:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowDateRelativeToToday
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.OpenRelativeToStartDateHelp:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowDateRelativeToStartDate
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.OpenRelativeToEndDateHelp:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowDateRelativeToEndDate
                        });
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.DeltaHelp:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowDeltaDate,
                            Text = text
                        });
                    // Unlike the other dialog cases, the chosen text travels with the action.
                    StopPipeline(context);
                    break;

                case KeyDescriptionActionEnum.ShowBqrWindow:
                    context.AutocompleteActions.Add(
                        new AutocompleteViewModelAction
                        {
                            Action = AutocompleteViewModelActionEnum.ShowBqrWindowEditor
                        });
                    StopPipeline(context);
                    break;
            }
        }

        /// <summary>
        /// Runs only with overrides on the selection and a function token. After
        /// Helper.UpdateOverrides it queues ShowInactive unless one is already queued, so at most
        /// one is added here.
        /// </summary>
        private void ProcessOverrides(IUserActionContext context)
        {
            if (context.AutocompleteActionOnSelect == null || context.AutocompleteActionOnSelect.Overrides == null
                || context.FunctionToken == null)
            {
                return;
            }

            Helper.UpdateOverrides(context);

            if (context.AutocompleteActions.All(a => a.Action != AutocompleteViewModelActionEnum.ShowInactive))
            {
                context.AutocompleteActions.Add(
                    new AutocompleteViewModelAction { Action = AutocompleteViewModelActionEnum.ShowInactive });
            }
        }

        /// <summary>
        /// Copies the selection's FormatString and FieldDataType onto the parameter value token
        /// that SeekUp finds from the edit token; if none is found, nothing changes.
        /// </summary>
        private void ProcessFormat(IUserActionContext context)
        {
            if (context.AutocompleteActionOnSelect == null || context.AutocompleteActionOnSelect.Selection == null
                || context.AutocompleteActionOnSelect.FormatString == null || context.EditToken == null)
            {
                return;
            }

            var pvToken = context.EditToken.SeekUp<IFbParameterValueToken>();
            if (pvToken != null)
            {
                pvToken.FormatString = context.AutocompleteActionOnSelect.FormatString;
                pvToken.FieldDataType = context.AutocompleteActionOnSelect.FieldDataType;
            }
        }

        /// <summary>
        /// Stops the pipeline and remembers it so the remaining steps of this action are skipped.
        /// </summary>
        private void StopPipeline(IUserActionContext context)
        {
            // UpdateContext checks this flag; context.StopPipeline alone would not skip the
            // remaining steps of this action.
            isPipelineStopped = true;
            context.StopPipeline();
        }
    }
}
