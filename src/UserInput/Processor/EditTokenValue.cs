using System.Linq;
using Unity;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Processor that picks which token to edit from the current selection; the checks run in order
	/// and the first matching token kind wins.
	/// </summary>
	public class EditTokenValue : BaseUserActionProcessor
	{
		/// <summary>
		/// Update the context to go into "Edit Token Text/Value/Mode" based upon current context Selected Token.
		/// </summary>
		public override void UpdateContext(IUserActionContext context)
		{
			// Process.
			LogAndDebugWrite("EditTokenValue");

			// With nothing selected there is nothing to edit, so the context is left unchanged.
			if (context.SelectedToken == null)
			{
				return;
			}

			// If the selectTokenis a function token then switch it to the function id token.
			var fbFunctionToken = context.SelectedToken as IFbFunctionToken;
			// A selected function token is redirected to its id token, so the checks below see the
			// function id rather than the function.
			if (fbFunctionToken != null)
			{
				// Select the function id token.
				context.DoSelectToken(fbFunctionToken.FunctionIdToken);
			}

			// Four cases that we need to take care of based upon current SelectedToken.
			// 	 - Place holder value
			//   - Plain parameter value
			//   - Parameter value AST (function, has some text)
			//   - Parameter Id AST
			IFbParameterToken fbParameterToken = context.SelectedToken as IFbParameterToken;
			// Fixed-value parameters and parameters with no values are never edited here; they
			// fall through to the final return at the end of this block.
			if (fbParameterToken != null && fbParameterToken.Values.Any() && !fbParameterToken.IsFixedValue)
			{
				// Only one is allowed so check for placeholder and single value and drill down.
				IFbTextToken fbTextToken = fbParameterToken.Values.First().ValueParts.FirstOrDefault() as IFbTextToken;
				// Only the first part of the first value is examined; a text part wins over a
				// nested function.
				if (null != fbTextToken)
				{
					// Handles both placeholder/actual value and non-placeholder case.  
					if (!fbParameterToken.IsMandatory)
					{
						// This will make sure the edits will get highlighted independent of the edit token.
						EditCancellation.Data = new EditCancellationData()
						{
							Text = fbParameterToken.ParameterId,
							ParameterId = fbParameterToken.ParameterId
						};

						// Edit the parameter id from ParameterValueLeg.
                        if (context.DoClearTokenValue)
                        {
                            // On clear, the parameter id is emptied before the id token is edited.
                            fbParameterToken.ParameterId = string.Empty;
                        }

                        // The parameter is selected first and its id token edited, so an optional
                        // parameter is edited by its id, not its value.
                        context.DoSelectToken(fbParameterToken);
						context.DoEditToken(fbParameterToken.ParameterIdToken);

						// Send a message to refresh the autocomplete.
						context.AutocompleteActions.Add(
							new AutocompleteViewModelAction()
							{
								Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
								Token = fbParameterToken.ParameterIdToken
							});

						return;
					}

					// This will make sure the edits will get highlighted independent of the edit token.
					EditCancellation.Data = new EditCancellationData()
					{
						Text = fbTextToken.Text
					};

					// Edit the parameter value from within ParameterLeg.
                    if (context.DoClearTokenValue)
                    {
                        // Clearing happens after the cancellation text is captured, so cancel can
                        // still restore the old value.
                        fbTextToken.Text = string.Empty;
                    }

                    // A text block is only selected here, not put into edit mode, unlike the plain
                    // text branch below.
                    IFbTextBlockToken fbTextBlockToken = fbTextToken as IFbTextBlockToken;
                    if (null != fbTextBlockToken)
                    {
                        // Select the complete string.
                        context.DoSelectToken(fbTextBlockToken);
                    }
                    else
                    {
                        // Multi-value parameters select their first value and drop its placeholder
                        // flag; single-value ones select the parameter itself.
                        if (fbParameterToken.IsSupportsMultiValue)
                        {
                            // Select the first value rather than the text token
                            context.DoSelectToken(fbParameterToken.Values.First());
                            // it is no longer the default message
                            fbParameterToken.Values.First().IsPlaceholderValue = false;
                        }
                        else
                        {
                            context.DoSelectToken(fbParameterToken);
                        }

                        // set ParameterToken
                        // need it for Function Dialog
                        // selected token is IFBTextToken, need ParameterToken or IFbParameterValueToken
                        context.ParameterToken = fbParameterToken;

                        // The text token is edited only after the selection is set, since the
                        // selection changes just before it.
                        context.DoEditToken(fbTextToken);
                    }
					
					// Send a message to refresh the autocomplete.
					context.AutocompleteActions.Add(
						new AutocompleteViewModelAction()
						{
							Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
							Token = fbTextToken,
                            Text = fbTextToken.Text
						});

					return;
				}

				// If the first part is a function the use the function id token.
				fbFunctionToken = fbParameterToken.Values.First().ValueParts.FirstOrDefault() as IFbFunctionToken;
				// A nested function in the first value is edited through its id token, with no
				// cancellation text recorded.
				if (null != fbFunctionToken)
				{
					// Edit the function id token.
					context.DoSelectToken(fbFunctionToken.FunctionIdToken);
					context.DoEditToken(fbFunctionToken.FunctionIdToken);

					// Send a message to refresh the autocomplete.
					context.AutocompleteActions.Add(
						new AutocompleteViewModelAction()
						{
							Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
							Token = fbFunctionToken
						});

					return;
				}

				// Any other first value part leaves the parameter unchanged with no edit mode.
				return;
			}

			IFbParameterValueToken fbParameterValueToken = context.SelectedToken as IFbParameterValueToken;
			if (null != fbParameterValueToken)
			{
				// This will make sure the edits will get highlighted independent of the edit token.
				IFbTextToken fbTextToken = fbParameterValueToken.GetFirstFbTextToken();
				// The cancellation data also keeps the placeholder flag, because the flag is
				// cleared just below and must be restorable.
				EditCancellation.Data = new EditCancellationData()
				{
					Text = fbTextToken.Text,
					IsPlaceholderValue = fbParameterValueToken.IsPlaceholderValue
				};

				// Edit the parameter value from within ParameterLeg.
				fbParameterValueToken.IsPlaceholderValue = false;
				if (context.DoClearTokenValue)
				{
					fbTextToken.Text = string.Empty;
				}

				context.DoEditToken(fbTextToken);

				// Used in IntegrateUserActionResult for placeholder default message logic.
				context.ParameterValueToken = fbParameterValueToken;
				// Both the value and its owning parameter are stored for later steps that handle
				// the placeholder message.
				context.ParameterToken = fbParameterValueToken.Parameter;

				// Send a message to refresh the autocomplete.
				context.AutocompleteActions.Add(
					new AutocompleteViewModelAction()
					{
						Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
						Token = fbTextToken,
					});

				return;
			}

			// The remaining branches edit the selected token directly, each recording its current
			// text first for cancellation.
			IFbTextBlockToken fbTextBlockToken2 = context.SelectedToken as IFbTextBlockToken;
			if (null != fbTextBlockToken2)
			{
				// This will make sure the edits will get highlighted independent of the edit token.
				EditCancellation.Data = new EditCancellationData()
				{
					Text = fbTextBlockToken2.Text
				};

				// Edit the parameter value from within ParameterLeg.
				if (context.DoClearTokenValue)
				{
					fbTextBlockToken2.Text = string.Empty;
				}

				context.DoEditToken(fbTextBlockToken2);

				// Send a message to refresh the autocomplete.
				context.AutocompleteActions.Add(
					new AutocompleteViewModelAction()
					{
						Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
						Token = fbTextBlockToken2,
					});

				return;
			}

			IFbParameterIdToken fbParameterIdToken = context.SelectedToken as IFbParameterIdToken;
			if (null != fbParameterIdToken)
			{
				// This will make sure the edits will get highlighted independent of the edit token.
				EditCancellation.Data = new EditCancellationData()
				{
					Text = fbParameterIdToken.Text
				};

				// Edit the parameter id.
				context.DoEditToken(fbParameterIdToken);

				// Send a message to refresh the autocomplete.
				context.AutocompleteActions.Add(
					new AutocompleteViewModelAction()
					{
						Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
						Token = fbParameterIdToken,
					});

				return;
			}

			IFbFunctionIdToken fbFunctionIdToken = context.SelectedToken as IFbFunctionIdToken;
			if (null != fbFunctionIdToken)
			{
				// This will make sure the edits will get highlighted independent of the edit token.
				EditCancellation.Data = new EditCancellationData()
				{
					Text = fbFunctionIdToken.Text
				};

				// Edit the function id.
				context.DoEditToken(fbFunctionIdToken);

				// Send a message to refresh the autocomplete.
				context.AutocompleteActions.Add(
					new AutocompleteViewModelAction()
					{
						Action = Enumerations.AutocompleteViewModelActionEnum.EditContextChanged,
						Token = fbFunctionIdToken,
					});

				return;
			}
		}
	}
}
