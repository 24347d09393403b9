using System;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Unity;
using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
	/// <summary>
	/// First processor of a session: it builds or verifies the token hierarchy, sets the initial
	/// selection and edit state, and resets reused view models.
	/// </summary>
	public class Initialize : BaseUserActionProcessor
	{
		/// <summary>
		/// Unity factory for objects.
		/// </summary>
		[Dependency]
		public IUnityFactory Factory { get; set; }

		/// <summary>
		/// FunctionDataResolverService
		/// </summary>
		[Dependency]
		public IFunctionDataResolverService FunctionDataResolverService { get; set; }

	    /// <summary>
	    /// ExternalValueReferenceParser
	    /// </summary>
	    [Dependency]
	    public IExternalValueReferenceParser ExternalValueReferenceParser { get; set; }

		/// <summary>
		/// Update the context for Initialize.
		/// </summary>
		/// <param name="context"></param>
		public override void UpdateContext(IUserActionContext context)
		{
			// Process.
			LogAndDebugWrite("Initialize");

			// Drop cache immediately so resolver will be in sync.
			FunctionDataResolverService.DropCache();

		    // The parser needs the hosting app to resolve value references, so this must run
		    // before any parsing.
		    var host = Container.Resolve<IHost>();

			// Let parser know to check for usingValue references.
            ((ExternalValueReferenceParser)ExternalValueReferenceParser).HostingApp = host.HostingApp;

            // If we don't have a token hierarchy then make and initialize it otherwise use it.
			if (context.TokenHierarchy == null || context.TokenHierarchy.GetFirstFbFunctionToken() == null)
			{
				// First run.  Create a default tokenset if there is not one. 
				IFbTokenHierarchy fbTokenHierarchy = FbTokenHierarchy.CreateInitializedHierarchyWithFunctionToken();
				// A newly created hierarchy starts by editing the function id, so the user can
				// type a function name straight away.
				IFbFunctionToken fbFunctionToken = fbTokenHierarchy.GetFirstFbFunctionToken();

				// Set new token set into context.
				context.FunctionToken = fbFunctionToken;
				context.TokenHierarchy = fbTokenHierarchy;

				// Select the function and go into edit function id mode by default.
				context.DoSelectToken(fbFunctionToken.FunctionIdToken);
				context.DoEditToken(fbFunctionToken.FunctionIdToken);

				// Send a message to refresh the autocomplete.
				context.AutocompleteActions.Add(
					new AutocompleteViewModelAction()
					{
						Action = AutocompleteViewModelActionEnum.EditContextChanged,
						Token = context.EditToken
					});

			}
			else
			{
				// Otherwise use used the provided token hierarchy and verify it.
				IFbFunctionToken fbFunctionToken = context.TokenHierarchy.GetFirstFbFunctionToken();
				// The outer check already ensures a function token exists, so this throw guards
				// only against the hierarchy changing between the two lookups.
				if (null == fbFunctionToken)
				{
					throw new ApplicationException("Initialize ActionProcessor error: functionToken was not found.");
				}

				context.FunctionToken = fbFunctionToken;

				// Perform processing on the provided token hierarchy before we pass it to the function builder.
				Helper.SpecialTokenHierarchyProcessingOnInitialization(context);

				// Fill in initial parameter placeholders.
				Helper.SetInitialParameters(context);

				// Default to selecting the function when nothing is selected.
				if (null == context.TokenHierarchy.GetSelectedFbToken())
				{
					// Always true here, since FunctionToken was assigned above; the warning is
					// only a fallback.
					if (context.FunctionToken != null)
					{
						context.DoSelectToken(context.FunctionToken);
					}
					else
					{
                        Logger.GetLogger(this).Warn("Can't find function token to select!");
					}
				}

				// Remember the text of the active edit token for cancellation.
				if (null != context.EditToken)
				{
					// An edit token already in edit mode is captured too, so cancel restores the
					// text it had at session start.
					EditCancellation.Data = new EditCancellationData()
					{
						Text = context.EditToken.Text
					};
				}

				// Send a message to refresh the autocomplete.
				context.AutocompleteActions.Add(
					new AutocompleteViewModelAction()
					{
						Action = AutocompleteViewModelActionEnum.EditContextChanged,
						Token = context.EditToken
					});
			}

			// Add an action to the view to set its preferred window dimensions.
			var viewModelAction = new FunctionBuilderViewModelAction()
			{
				Action = ViewModelActionEnum.SetPreferredWindowsDimensions
			};
			context.ViewModelActions.Add(viewModelAction);

			// Reset Function ViewModel.
			ResetAutocompleteViewModels(context);
		}

		/// <summary>
		/// Reset autocomplete viewmodels because the host does not destroy our objects.
		/// </summary>
		private void ResetAutocompleteViewModels(IUserActionContext context)
		{
			// Only view models listed here are reset; add a display here when its view model
			// implements Reset.
			AutocompleteDisplayEnum[] vmsThatImplementReset = new AutocompleteDisplayEnum[] { AutocompleteDisplayEnum.AcFieldList };
			foreach (var autoCompleteDisplayEnum in vmsThatImplementReset)
			{
				try
				{
					// A failure on one view model is logged and skipped so it cannot stop
					// initialization.
					var vm = Factory.Create<IAutocompleteViewModel>(autoCompleteDisplayEnum.ToString());
					vm.Reset(context);
				}
				catch (Exception ex)
				{
					Logger.GetCurrentClassLogger().ErrorException("Factory can't resolve " + autoCompleteDisplayEnum + " or error resetting it.", ex);
				}
			}
		}
	}
}
