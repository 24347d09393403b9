using System;
using System.Linq;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.ApiSettings;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// Final step of the pipeline: makes sure a token is in edit mode, determines text mode, updates parameter
	///  prompts and focus, and creates automation ids.
	/// </summary>
	public class FinalProcessing : BaseUserActionProcessor
	{
		/// <summary>
		/// Used only when UI automation is enabled in the registry settings.
		/// </summary>
		[Dependency]
		public IUiAutomationHelper UiAutomationHelper { get; set; }

		/// <summary>
		/// Runs last, so every path through the pipeline ends with an edit token, text mode, focus
		/// and metadata state set.
		/// </summary>
		public override void UpdateContext(IUserActionContext context)
		{
			// Process.
			LogAndDebugWrite("FinalProcessing");

			// Recovery applies only when no token is in edit mode and no Exit action is queued,
			// since exiting leaves none on purpose.
			IFbToken editToken = context.TokenHierarchy.GetIsEditFbToken();
			if (null == editToken)
			{
				if (context.ViewModelActions.All(a => a.Action != ViewModelActionEnum.Exit))
				{
					LogAndDebugWrite("!!!!!!!!!!!!!!!!!!!! ERROR !!!!!!!!!!!!!!!!! No token is in edit mode");
				    
                    // Fixup - we really need to log this because it is bad.
					editToken = context.TokenHierarchy.GetFirstMatchingToken(t => t.IsEditable);
                    if (null != editToken)
					{
                        // The fallback needs a selectable ancestor; without one no fixup is made
                        // and the context stays without an edit token.
                        IFbToken selectToken = editToken.SeekUp<IFbToken>(t => t.IsSelectable);
                        if (null != selectToken)
                        {
                            // This is the gotcha - did we have nested edit tokens.  So try switching to an un-nested token.
                            IFbToken firstUnnestedEditToken = context.TokenHierarchy.GetFirstMatchingToken(t => t != selectToken && t.IsEditable && !(t is FbParameterIdToken));
                            if (null != firstUnnestedEditToken)
                            {
                                IFbToken unnestedSelectToken = firstUnnestedEditToken.SeekUp<IFbToken>(t => t.IsSelectable);
                                if (null != unnestedSelectToken && null != firstUnnestedEditToken)
                                {
                                    // Switch to unnested token if both are okay.
                                    selectToken = unnestedSelectToken;
                                    editToken = firstUnnestedEditToken;
                                }
                            }

                            // Select and edit first editable.
                            LogAndDebugWrite("!!!!!!!!!!!!!!!!!!!! FIXUP !!!!!!!!!!!!!!!!! Fixup by select and edit a default token.");
                            context.DoSelectToken(selectToken);
                            context.DoEditToken(editToken);
                            context.IsVmUpdateRequired = true;
                            // Sends a TextChanged action so the repaired selection and edit state
                            // are processed again.
                            UserActionSender.SendUserAction(EventAggregator, new UserActionData() { UserAction = UserActionEnum.TextChanged });
                        }
                    }
                }
			}

			// Determine text mode.
			DetermineTextMode(context);

			// Evaluate functions and determine whether they should show their parameters.
			if (context.TokenHierarchy != null)
			{
				// Run over every function token, including nested ones, so each can decide whether
				// to show its parameter prompts.
				context.TokenHierarchy.GetAllSubTokens().OfType<IFbFunctionToken>().ToList().ForEach(f => f.SetShowParameterPrompts());

				// Focus.
				if (!context.GiveAutocompleteFocus && !context.HostIsClosed)
				{
					// Focus falls back in order: edit token, selected token, first function token,
					// then the hierarchy root, so a target is always found.
					IFbToken fbToken = context.TokenHierarchy.GetIsEditFbToken();
					if (fbToken == null)
					{
						fbToken = context.TokenHierarchy.GetSelectedFbToken();
					}

					if (fbToken == null)
					{
						fbToken = context.TokenHierarchy.GetFirstFbFunctionToken();
					}

					if (fbToken == null)
					{
						fbToken = context.TokenHierarchy;
					}

					context.DoFocusToken(fbToken);
				}
			}

			// Get metadata state into command context.
			Helper.GetMetadataStateToContext(context);

			// Create automation ids.
			if (ApiRegistrySettings.IsEnabledForUiAutomation())
			{
				UiAutomationHelper.CreateAutomationIds(context);
			}
		}

		/// <summary>
		/// Determine text mode based upon content of tokens and caret position.
		/// </summary>
		/// <param name="context"></param>
		private void DetermineTextMode(IUserActionContext context)
		{
			// Text mode defaults off and is on only when the relevant parameter value is not a
			// literal.
			context.IsTextMode = false;
			IFbParameterValueToken fbParameterValueToken = null;
			if (context.EditToken != null)
			{
				fbParameterValueToken = context.EditToken.Parent as IFbParameterValueToken;
				if (fbParameterValueToken != null)
				{
					context.IsTextMode = !fbParameterValueToken.IsValueLiteral;
				}

				// With an edit token present, the selection is never consulted, even when its
				// parent is not a parameter value.
				return;
			}

			fbParameterValueToken = context.SelectedToken as IFbParameterValueToken;
			if (fbParameterValueToken != null)
			{
				context.IsTextMode = !fbParameterValueToken.IsValueLiteral;
				return;
			}

			IFbParameterToken fbParameterToken = context.SelectedToken as IFbParameterToken;
			// Multi-value parameters are skipped because a single value cannot speak for all of
			// them.
			if (fbParameterToken != null && !fbParameterToken.IsSupportsMultiValue)
			{
				fbParameterValueToken = fbParameterToken.Values.FirstOrDefault();
				if (fbParameterValueToken != null)
				{
					context.IsTextMode = !fbParameterValueToken.IsValueLiteral;
					return;
				}

			}

		}
	}
}
