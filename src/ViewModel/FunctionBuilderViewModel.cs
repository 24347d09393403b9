/*
 * Runs the main editing window of a function-building UI. It holds the bindable state (button
 * labels, visibility flags, overlay content, context menus, display mode) and turns most button
 * presses into user-action messages published through an event aggregator. Dependencies arrive by
 * property injection, and assigning EventAggregator is what subscribes the class to its events.
 * After an action has been processed, ApplyUserActionContext pushes the resulting context into the
 * token hierarchy view model, autocomplete, button state, host actions and focus, in a fixed
 * order. Hint generation and field-override lookups go through two delayed timed actions, and
 * initialization picks a first selected token before sending the Initialize action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using DependencyAttribute = Unity.DependencyAttribute;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.ApiSettings;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Errors;
using Talrotro.FunctionBuilder.Common.Exceptions;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI.Behaviors;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Menu;
using Talrotro.FunctionBuilder.UI.ViewModel.Overlay;
using Talrotro.Util;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using KeyDescriptionTuple = Talrotro.FunctionBuilder.Common.Tuples.KeyDescriptionTuple;
using KeyDescriptionActionEnum = Talrotro.FunctionBuilder.Common.Tuples.KeyDescriptionActionEnum;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class FunctionBuilderViewModel : BaseViewModel, IFunctionBuilderViewModel, IDisposable
	{
		/// <summary>
		/// Captured when the instance is constructed, so it is the constructing thread's
		/// dispatcher. SetExternalValues and WakeUpServices queue work onto it, which keeps token
		/// view model updates on that thread even when the caller runs on another one.
		/// </summary>
		private		readonly	Dispatcher							_dispatcher = Dispatcher.CurrentDispatcher;
		/// <summary>
		/// Backing field for the injected aggregator. Its property setter also subscribes to
		/// events, so this field is never assigned directly.
		/// </summary>
		private		IEventAggregator								_eventAggregator;

		/// <summary>
		/// Configured in the constructor to run DoGenerateHint with HintDelay on the constructing
		/// thread's dispatcher. It is fed by GenerateHintAfterDelay, the handler for
		/// UpdateHintDisplayEvent.
		/// </summary>
		private		readonly	TimedAction<object>					_hintageTimedAction;
		/// <summary>
		/// The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so this is
		/// 500 ms.
		/// </summary>
		private static readonly	TimeSpan							HintDelay = new TimeSpan(0, 0, 0, 0, 500);

		/// <summary>
		/// Configured to run DoHandleAutocompleteListUpdated after the 1000 ms delay below. It is
		/// fed only when override display is enabled; see HandleAutocompleteListUpdatedEvent.
		/// </summary>
		private		readonly	TimedAction<IEnumerable<string>>	_autocompleteListUpdatedEventTimedAction;
		private static readonly	TimeSpan							AutocompleteListUpdatedEventDelay = new TimeSpan(0, 0, 0, 0, 1000);

		/// <summary>
		/// Set by Dispose(bool) before anything is released, so a second Dispose call does nothing.
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		/// Builds both timed actions and every command. Most commands only publish a UserActionData
		/// through UserActionSender, and the effect of that action comes back later through
		/// ApplyUserActionContext. The lambdas read EventAggregator and Container when they run,
		/// not here, so those injected properties need only be set before the first button press.
		/// </summary>
		public FunctionBuilderViewModel()
		{
			_hintageTimedAction = new TimedAction<object>
			{
				Action = DoGenerateHint,
				ActionDispatcher = Dispatcher.CurrentDispatcher,
				Delay = HintDelay,
			};

			_autocompleteListUpdatedEventTimedAction = new TimedAction<IEnumerable<string>>
			{
				Action = DoHandleAutocompleteListUpdated,
				ActionDispatcher = Dispatcher.CurrentDispatcher,
				Delay = AutocompleteListUpdatedEventDelay,
			};

			// Starting state: formula display, main grid shown, top row shown, and OK labelled
			// "Ok" and marked as the default action. IsOkButtonEnabled keeps its default of false
			// until SetOkAndCancelButtonState runs.
			TokenDisplayMode = TokenDisplayModeEnum.ShowFormula;
			IsFbContentGridVisible = true;
			OkCommand = new DelegateCommand(DoOkCommand);
			OkButtonLabel = "Ok";
			IsOkButtonDefaultAction = true;
			// Cancel does not close anything itself; it sends an Exit user action. In this class
			// the window is closed by CloseFunctionBuilder, when a returned context carries an
			// Exit view model action.
			CancelCommand = new DelegateCommand(() => UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.Exit }));
			CancelButtonLabel = "Cancel";
			// The context-menu request carries a ShowTokenContextMenuEventFreight as its payload;
			// the other user-action commands carry none.
			ContextMenuCommand = new DelegateCommand(() => UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.ContextMenu, Freight = new ShowTokenContextMenuEventFreight() }));
			InsertCommand = new DelegateCommand(() => UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.InsertToken }));
			AppendCommand = new DelegateCommand(() => UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.AppendToken }));
			PreferencesCommand = new DelegateCommand(SwitchUiToPreferences);
			CycleDisplayModeCommand = new DelegateCommand(() => UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.CycleDisplayMode }));
			// Passing null to ShowOverlay clears the substitute content and shows the main grid
			// again.
			DismissOverlayCommand = new DelegateCommand(() => ShowOverlay(null));
			// The help jump page is resolved from the container at each press rather than created
			// once in the constructor.
			HelpCommand = new DelegateCommand(() => ShowOverlay(Container.Resolve<HelpJumpPageViewModel>()));
			// Goes through ShowFaq(true), which loads the FAQ view model before showing it.
			FaqCommand = new DelegateCommand(() => ShowFaq(true));
			TestCommand = new DelegateCommand(() => ShowOverlay(Container.Resolve<HelpJumpPageViewModel>()));
			IsTopRowControlsVisible = true;
		}

		#region Commands

		/// <summary>
		/// Every command property in this region uses the same setter: a reference-equal value is
		/// ignored, otherwise the field is replaced and PropertyChanged is raised with the name as
		/// a literal string. Renaming a property therefore means updating that string too.
		/// </summary>
		private DelegateCommand _okCommand;
		public	DelegateCommand	OkCommand
		{
			get { return _okCommand; }
			set
			{
				if (_okCommand == value)
				{
					return;
				}
				_okCommand = value;
				OnPropertyChanged("OkCommand");
			}
		}

		private DelegateCommand _cancelCommand;
		public	DelegateCommand	CancelCommand
		{
			get { return _cancelCommand; }
			set
			{
				if (_cancelCommand == value)
				{
					return;
				}
				_cancelCommand = value;
				OnPropertyChanged("CancelCommand");
			}
		}

		private DelegateCommand _contextMenuCommand;
		public	DelegateCommand	ContextMenuCommand
		{
			get { return _contextMenuCommand; }
			set
			{
				if (_contextMenuCommand == value)
				{
					return;
				}
				_contextMenuCommand = value;
				OnPropertyChanged("ContextMenuCommand");
			}
		}

		private DelegateCommand _insertCommand;
		public	DelegateCommand	InsertCommand
		{
			get { return _insertCommand; }
			set
			{
				if (_insertCommand == value)
				{
					return;
				}
				_insertCommand = value;
				OnPropertyChanged("InsertCommand");
			}
		}

		private DelegateCommand _appendCommand;
		public	DelegateCommand	AppendCommand
		{
			get { return _appendCommand; }
			set
			{
				if (_appendCommand == value)
				{
					return;
				}
				_appendCommand = value;
				OnPropertyChanged("AppendCommand");
			}
		}

		private DelegateCommand _keysHelpCommand;
		public	DelegateCommand	KeysHelpCommand
		{
			get { return _keysHelpCommand; }
			set
			{
				if (_keysHelpCommand == value)
				{
					return;
				}
				_keysHelpCommand = value;
				OnPropertyChanged("KeysHelpCommand");
			}
		}

		private DelegateCommand _helpCommand;
		public	DelegateCommand	HelpCommand
		{
			get { return _helpCommand; }
			set
			{
				if (_helpCommand == value)
				{
					return;
				}
				_helpCommand = value;
				OnPropertyChanged("HelpCommand");
			}
		}

		private DelegateCommand _preferencesCommand;
		public	DelegateCommand	PreferencesCommand
		{
			get { return _preferencesCommand; }
			set
			{
				if (_preferencesCommand == value)
				{
					return;
				}
				_preferencesCommand = value;
				OnPropertyChanged("PreferencesCommand");
			}
		}

		private DelegateCommand _cycleDisplayModeCommand;
		public DelegateCommand	CycleDisplayModeCommand
		{
			get { return _cycleDisplayModeCommand; }
			set
			{
				if (_cycleDisplayModeCommand == value)
				{
					return;
				}
				_cycleDisplayModeCommand = value;
				OnPropertyChanged("CycleDisplayModeCommand");
			}
		}

		private DelegateCommand _dismissOverlayCommand;
		public	DelegateCommand	DismissOverlayCommand
		{
			get { return _dismissOverlayCommand; }
			set
			{
				if (_dismissOverlayCommand == value)
				{
					return;
				}
				_dismissOverlayCommand = value;
				OnPropertyChanged("DismissOverlayCommand");
			}
		}

		private DelegateCommand _faqCommand;
		public	DelegateCommand	FaqCommand
		{
			get { return _faqCommand; }
			set
			{
				if (_faqCommand == value)
				{
					return;
				}
				_faqCommand = value;
				OnPropertyChanged("FaqCommand");
			}
		}

		private DelegateCommand _testCommand;
		public	DelegateCommand	TestCommand
		{
			get { return _testCommand; }
			set
			{
				if (_testCommand == value)
				{
					return;
				}
				_testCommand = value;
				OnPropertyChanged("TestCommand");
			}
		}

		#endregion

		#region Injected properties
		/// <summary>
		/// Used on demand to resolve overlay view models, context menus, a replacement token
		/// hierarchy view model and the set provider services warmed up at start.
		/// </summary>
		[Dependency] public IUnityContainer								Container							{ get; set; }
		[Dependency] public IFbLogger									Logger								{ get; set; }
		/// <summary>
		/// Each non-null assignment calls SubscribeToEvents again, and each Prism Subscribe call
		/// adds another subscription. Assigning a second non-null aggregator would therefore run
		/// handlers once per subscription. Assigning null leaves any existing subscriptions in
		/// place.
		/// </summary>
		[Dependency] public IEventAggregator							EventAggregator
		{
			get { return _eventAggregator; }
			set
			{
				_eventAggregator = value;
				if (_eventAggregator != null)
				{
					SubscribeToEvents();
				}
			}
		}

		private FbTokenHierarchyViewModel _tokenHierarchyViewModel;
		/// <summary>
		/// Injected at first, then replaced in ApplyUserActionContext whenever an incoming context
		/// carries a hierarchy with a different UniqueIdentifier.
		/// </summary>
		[Dependency] 
		public FbTokenHierarchyViewModel TokenHierarchyViewModel
		{
			get { return _tokenHierarchyViewModel; }
			set
			{
				if (_tokenHierarchyViewModel == value)
				{
					return;
				}
				_tokenHierarchyViewModel = value;
				OnPropertyChanged("TokenHierarchyViewModel");
			}
		}

		[Dependency] public UserActionManager							ActionManager						{ get; set; }
		[Dependency] public IHost										Host								{ get; set; }
		[Dependency] public IAutocomplete								Autocomplete						{ get; set; }
		[Dependency] public IPrompt										Prompt								{ get; set; }
		[Dependency] public IModelMetadataHelper						MetadataHelper						{ get; set; }
		[Dependency] public Talrotro.FunctionBuilder.UI.Hintage.IHintManager HintManager					{ get; set; }
		[Dependency] public IHintViewModel								HintViewModel						{ get; set; }
		/// <summary>
		/// Not injected. It is set by DoViewModelAction when a SetAutocompleteText action arrives.
		/// </summary>
		public IAutocompleteActionOnSelect								AutocompleteActionOnSelect			{ get; set; }
		[Dependency] public IPreferencesService							PreferencesService					{ get; set; }
		[Dependency] public IPrependAndAppendTokenAnalyzer				PrependAndAppendTokenAnalyzer		{ get; set; }
		[Dependency] public TestViewModel								TestVm								{ get; set; }
		[Dependency] public IFieldOverridesLookupService				FieldOverridesLookupService			{ get; set; }

		#endregion

		public WindowHandlingEnum WindowHandling
		{
			// Reads straight through to Host, so Host must be injected before any binding reads
			// this property.
			get
			{
				return Host.WindowHandling;
			}
			set
			{
				if (WindowHandling == value)
				{
					return;
				}
				OnPropertyChanged("WindowHandling");
			}
		}
		public AutocompleteDisplayEnum			CurrentAutocompleteDisplay
		{
			// Read through to Autocomplete on every access. This class raises no PropertyChanged
			// for it, so a binding refreshes only when it rereads the value.
			get
			{
				return Autocomplete.CurrentAutocompleteDisplay;
			}
		}

		/// <summary>
		/// Starts as ShowFormula and is switched by CycleDisplayMode when a CycleDisplayMode view
		/// model action arrives.
		/// </summary>
		private TokenDisplayModeEnum _tokenDisplayMode;
		public	TokenDisplayModeEnum			TokenDisplayMode
		{
			get
			{
				return _tokenDisplayMode;
			}
			set
			{
				if (_tokenDisplayMode == value)
				{
					return;
				}
				_tokenDisplayMode = value;
				OnPropertyChanged("TokenDisplayMode");
			}
		}

		/// <summary>
		/// ShowOverlay keeps this as the inverse of whether a substitute view model is shown.
		/// SwitchUiToPreferences and HostTitleChanged act only while it is true.
		/// </summary>
		private bool _isFbContentGridVisible;
		public	bool							IsFbContentGridVisible
		{
			get
			{
				return _isFbContentGridVisible;
			}
			set
			{
				if (_isFbContentGridVisible == value)
				{
					return;
				}
				_isFbContentGridVisible = value;
				OnPropertyChanged("IsFbContentGridVisible");
			}
		}

		/// <summary>
		/// The view model shown in place of the main grid. Set by ShowOverlay and cleared by
		/// CloseFunctionBuilder.
		/// </summary>
		private BaseViewModel _subsitituteUiViewModel;
		public	BaseViewModel					SubstituteUiViewModel
		{
			get { return _subsitituteUiViewModel; }
			set
			{
				if (_subsitituteUiViewModel == value)
				{
					return;
				}
				_subsitituteUiViewModel = value;
				OnPropertyChanged("SubstituteUiViewModel");
			}
		}

		/// <summary>
		/// Cleared to null by CloseFunctionBuilder together with the substitute view model.
		/// </summary>
		private BaseViewModel _overlayContent;
		public	BaseViewModel					OverlayContent
		{
			get { return _overlayContent; }
			set
			{
				if (_overlayContent == value)
				{
					return;
				}
				_overlayContent = value;
				OnPropertyChanged("OverlayContent");
			}
		}

		private bool _doShowHint;
		public	bool							DoShowHint
		{
			get
			{
				return _doShowHint;
			}
			set
			{
				if (_doShowHint == value)
				{
					return;
				}
				_doShowHint = value;
				OnPropertyChanged("DoShowHint");
			}
		}

		/// <summary>
		/// Rebuilt by InitializeParameterContextMenu at each full initialization and refiltered for
		/// each context in ApplyUserActionContext. That method dereferences it, so it must be built
		/// before the first context arrives.
		/// </summary>
		private ContextMenuViewModel _parameterContextMenu;
		public ContextMenuViewModel		ParameterContextMenu
		{
			get { return _parameterContextMenu; }
			set
			{
				if (_parameterContextMenu == value)
				{
					return;
				}
				_parameterContextMenu = value;
				OnPropertyChanged("ParameterContextMenu");
			}
		}

		/// <summary>
		/// Rebuilt by InitializeTokenContextMenu, which disposes the menu it replaces.
		/// </summary>
		private ContextMenuViewModel _tokenContextMenu;
		public ContextMenuViewModel		TokenContextMenu
		{
			get { return _tokenContextMenu; }
			set
			{
				if (_tokenContextMenu == value)
				{
					return;
				}
				_tokenContextMenu = value;
				OnPropertyChanged("TokenContextMenu");
			}
		}

		/// <summary>
		/// Changed through ShowAdorner, which leaves it as it is when ApiRegistrySettings reports
		/// the adorner menu disabled. CloseFunctionBuilder sets it to false directly.
		/// GetViewModelContext copies it into IsOptionalParameterContextMenuVisible.
		/// </summary>
		private bool _isAdornerVisible;
		public	bool							IsAdornerVisible
		{
			get
			{
				return _isAdornerVisible;
			}
			set
			{
				if (_isAdornerVisible == value)
				{
					return;
				}
				_isAdornerVisible = value;
				OnPropertyChanged("IsAdornerVisible");
			}
		}

		/// <summary>
		/// Backing field for IsTopRowControlsVisible. Initialization sets it to false when the
		/// offline overlay is shown and to true otherwise.
		/// </summary>
		private bool _needTopRowControls;
		public	bool							IsTopRowControlsVisible
		{
			get
			{
				return _needTopRowControls;
			}
			set
			{
				if (_needTopRowControls == value)
				{
					return;
				}
				_needTopRowControls = value;
				OnPropertyChanged("IsTopRowControlsVisible");
			}
		}

		/// <summary>
		/// Recomputed for each context in ApplyUserActionContext from the prepend and append
		/// analysis.
		/// </summary>
		private bool _isInsertTokenVisible;
		public	bool							IsInsertTokenVisible
		{
			get
			{
				return _isInsertTokenVisible;
			}
			set
			{
				if (_isInsertTokenVisible == value)
				{
					return;
				}
				_isInsertTokenVisible = value;
				OnPropertyChanged("IsInsertTokenVisible");
			}
		}

		private bool _isSelectedTokenInTextMode;
		public	bool							IsSelectedTokenInTextMode
		{
			get
			{
				return _isSelectedTokenInTextMode;
			}
			set
			{
				if (_isSelectedTokenInTextMode == value)
				{
					return;
				}
				_isSelectedTokenInTextMode = value;
				OnPropertyChanged("IsSelectedTokenInTextMode");
			}
		}

		public string VersionString
		{
			// Built fresh on every read from the release and date application settings, followed
			// by the current thread's culture and UI culture, all joined with ", ". For example, a
			// release R, date D and two en-US cultures give "Release: R, D, en-US, en-US".
			// PrivateInitialize logs it.
			get
			{
				return String.Join(", ",
					String.Format("Release: {0}, {1}", Talrotro.FunctionBuilder.UI.Properties.Settings.Default.FunctionBuilderRelease, Talrotro.FunctionBuilder.UI.Properties.Settings.Default.FunctionBuilderDate),
					Thread.CurrentThread.CurrentCulture.ToString(),
					Thread.CurrentThread.CurrentUICulture.ToString());
			}
			set
			{
				if (String.Equals(VersionString, value, StringComparison.Ordinal))
				{
					return;
				}
				OnPropertyChanged("VersionString");
			}
		}

		/// <summary>
		/// Always set together with IsOkButtonDefaultAction, through SetOkAndCancelButtonState.
		/// </summary>
		private bool _isOkButtonEnabled;
		public bool								IsOkButtonEnabled
		{
			get
			{
				return _isOkButtonEnabled;
			}
			set
			{
				if (_isOkButtonEnabled == value)
				{
					return;
				}
				_isOkButtonEnabled = value;
				OnPropertyChanged("IsOkButtonEnabled");
			}
		}

		private bool _isOkButtonDefaultAction;
		public bool								IsOkButtonDefaultAction
		{
			get
			{
				return _isOkButtonDefaultAction;
			}
			set
			{
				if (_isOkButtonDefaultAction == value)
				{
					return;
				}
				_isOkButtonDefaultAction = value;
				OnPropertyChanged("IsOkButtonDefaultAction");
			}
		}

		/// <summary>
		/// Switches between "Ok" and "Continue" depending on whether the autocomplete subpanel is
		/// visible. Ordinal comparison means that only an identical string, or null against null,
		/// skips the change notification.
		/// </summary>
		private string _okButtonLabel;
		public string OkButtonLabel
		{
			get
			{
				return _okButtonLabel;
			}
			set
			{
				if (String.Equals(_okButtonLabel, value, StringComparison.Ordinal))
				{
					return;
				}
				_okButtonLabel = value;
				OnPropertyChanged("OkButtonLabel");
			}
		}

		private string _cancelButtonLabel;
		public string CancelButtonLabel
		{
			get
			{
				return _cancelButtonLabel;
			}
			set
			{
				if (String.Equals(_cancelButtonLabel, value, StringComparison.Ordinal))
				{
					return;
				}
				_cancelButtonLabel = value;
				OnPropertyChanged("CancelButtonLabel");
			}
		}

		/// <summary>
		/// Comes either from Host.Title through HostTitleChanged or from an overlay that implements
		/// IAlternativeTitleProvider.
		/// </summary>
		private string _title;
		public string							Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (String.Equals(_title, value, StringComparison.Ordinal))
				{
					return;
				}
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		/// <summary>
		/// Mirrors Host.IsClosed after each context is applied, so bindings can react once an Exit
		/// has been processed.
		/// </summary>
		private bool _hostIsClosed;
		public bool								HostIsClosed
		{
			get
			{
				return _hostIsClosed;
			}
			set
			{
				if (_hostIsClosed == value)
				{
					return;
				}
				_hostIsClosed = value;
				OnPropertyChanged("HostIsClosed");
			}
		}

		/// <summary>
		/// Both overloads run PrivateInitialize. This one passes no hierarchy, so no initial token
		/// selection is made.
		/// </summary>
		public void							Initialize()
		{
			PrivateInitialize();
		}

		public void							Initialize(IFbTokenHierarchy tokenHierarchy)
		{
			PrivateInitialize(tokenHierarchy);
		}

		/// <summary>
		/// Sends the Initialize action directly on the aggregator, marked through
		/// SetIsSentBySender, after handing this view model to the action manager. Unlike
		/// PrivateInitialize it does not set up the prompt, read preferences, show the splash,
		/// build context menus or change the overlay.
		/// </summary>
		public void							InitializeSynchronous()
		{
			ActionManager.ViewModel = this;
			UserActionData args = new UserActionData { UserAction = UserActionEnum.Initialize };
			args.SetIsSentBySender();
			EventAggregator.GetEvent<UserActionEvent>().Publish(args);
		}

		public void							SetPropertiesInAutocompleteContext(AutocompleteContext autocompleteContext)
		{
			// Forwards to Autocomplete only when it has been injected; otherwise the context is
			// left unchanged.
			if (Autocomplete != null)
			{
				Autocomplete.SetPropertiesInAutocompleteContext(autocompleteContext);
			}
		}

		/// <summary>
		/// Applies one processed user action to the UI. The hierarchy view model is replaced or
		/// refreshed first, then autocomplete actions run, then the buttons are set. The button
		/// labels read Autocomplete.IsAutocompleteSubpanelVisible, so they reflect the state left
		/// by DoAutocompleteActions. Host-level view model actions run before the closed check, so
		/// an Exit action can end the update there.
		/// </summary>
		public void							ApplyUserActionContext(UserActionContext context)
		{
			// A different UniqueIdentifier means the context refers to another hierarchy, so a new
			// view model is resolved. Replacing it copies nothing; values arrive only through
			// GetValuesFrom below, when IsVmUpdateRequired is true.
			if (context.TokenHierarchy.UniqueIdentifier != TokenHierarchyViewModel.UniqueIdentifier)
			{
				TokenHierarchyViewModel = Container.Resolve<FbTokenHierarchyViewModel>();
			}

			if (context.IsVmUpdateRequired)
			{
				TokenHierarchyViewModel.GetValuesFrom(context.TokenHierarchy);
			}

			Autocomplete.DoAutocompleteActions(context);
			SetOkAndCancelButtonState(context);

			// When autocomplete is to take focus, IsFocus is cleared on every token. FocusUpdate
			// also skips its token search in that case, so no token pulls focus back.
			if (context.GiveAutocompleteFocus)
			{
				Defocus(context);
			}

			DoViewModelActions(context);

			// Once the host reports closed, focus is cleared and every later step is skipped:
			// insert visibility, menu filtering, FocusUpdate and re-enabling text-changed events.
			HostIsClosed = Host.IsClosed;
			if (Host.IsClosed)
			{
				Defocus(context);
				return;
			}

			PrependResultEnum prepend = PrependAndAppendTokenAnalyzer.AnalyzePrepend(context);
			AppendResultEnum append = PrependAndAppendTokenAnalyzer.AnalyzeAppend(context);

			// The insert control shows when at least one of prepend or append is possible, that
			// is, when either analysis gives a result other than None.
			IsInsertTokenVisible = (prepend != PrependResultEnum.None || append != AppendResultEnum.None);
			IsSelectedTokenInTextMode = context.IsTextMode;
			// The predicate is true for ActionGroup 1 items and, when the function supports
			// overrides, for every item. With IsFunctionSupportsOverrides false, only the
			// "Function Overrides" entry passes; with it true, all three pass.
			ParameterContextMenu.FilterMenuItems(cmivm => cmivm.ActionGroup == 1 || context.IsFunctionSupportsOverrides);
			FocusUpdate(context);
			// Sets InhibitTextChangedEvents to false on every text token once the UI has been
			// updated from the context.
			ReenableTextChangedEvents();
			// Walks the hierarchy for selection, edit and error state after all UI updates are
			// done.
			DiagnosticSummarizeState();
		}

		/// <summary>
		/// Copies the input into a list, then queues one dispatcher call per value at Normal
		/// priority. The method can therefore be called from any thread and returns before any
		/// value is applied. Calls at the same priority are processed in the order they were
		/// queued.
		/// </summary>
		public void							SetExternalValues(IEnumerable<ExternalValue> externalValues)
		{
			List<ExternalValue> evs = externalValues.ToList();
			evs.ForEach(ev => _dispatcher.BeginInvoke(new Action<ExternalValue>(PrivateSetExternalValue), System.Windows.Threading.DispatcherPriority.Normal, ev));
		}

		/// <summary>
		/// Must be run from UI thread!
		/// </summary>
		private void							PrivateSetExternalValue(ExternalValue ev)
		{
			// Finds the parameter value token whose UniqueIdentifier matches. When nothing
			// matches, or the match is another token type, the value is dropped without any
			// message.
			FbParameterValueTokenViewModel viewModel = TokenHierarchyViewModel
				.GetMatchingTokens(tvm => tvm.UniqueIdentifier == ev.UniqueIdentifier)
				.OfType<FbParameterValueTokenViewModel>()
				.FirstOrDefault();

			if (viewModel != null)
			{
				// FormatExternalValue runs before ResolvedValue is read, so the token receives the
				// value as it stands after formatting.
				MetadataHelper.FormatExternalValue(ev, viewModel);
				viewModel.ExternalValue = ev.ResolvedValue;
			}
		}

		public void							ShowAdorner(bool doShow)
		{
			// When ApiRegistrySettings disables the adorner menu, both show and hide requests are
			// ignored.
			if (!ApiRegistrySettings.IsAdornerMenuDisabled())
			{
				IsAdornerVisible = doShow;
			}
		}

		/// <summary>
		/// If a text token is being edited, OK first simulates Enter on it. When that Enter was
		/// handled (DidTriggerEnterEvent), the press is consumed and no Ok action is sent, so
		/// finishing an in-progress edit takes one press and saving takes another.
		/// </summary>
		private void						DoOkCommand()
		{
			if (TokenHierarchyViewModel.GetFirstMatchingToken(t => t.IsEdit) is IFbTextTokenViewModel textViewModel)
			{
				SimulateEnterEventArgs args = new SimulateEnterEventArgs();
				textViewModel.DoSimulateEnterEvent(args);
				if (args.DidTriggerEnterEvent)
				{
					return;
				}
			}
			UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.Ok });
		}

		private void						SetOkAndCancelButtonState(UserActionContext context)
		{
			SetOkAndCancelButtonState(context.IsSaveEnabled);
		}

		/// <summary>
		/// While the autocomplete subpanel is visible, the buttons read Continue and Back, and OK
		/// is enabled and default regardless of isSaveEnabled. Otherwise they read Ok and Cancel,
		/// and both flags follow isSaveEnabled. For example, isSaveEnabled false with no subpanel
		/// gives a disabled, non-default Ok.
		/// </summary>
		private void						SetOkAndCancelButtonState(bool isSaveEnabled)
		{
			if (Autocomplete.IsAutocompleteSubpanelVisible)
			{
				OkButtonLabel = "Continue";
				CancelButtonLabel = "Back";
				// Chained assignment: IsOkButtonDefaultAction is set first and the same value is
				// then assigned to IsOkButtonEnabled.
				IsOkButtonEnabled = IsOkButtonDefaultAction = true;
			}
			else
			{
				OkButtonLabel = "Ok";
				CancelButtonLabel = "Cancel";
				IsOkButtonEnabled = IsOkButtonDefaultAction = isSaveEnabled;
			}
		}

		private void						GenerateHintAfterDelay(object o)
		{
			// Passes the event payload to the timed action, which later calls DoGenerateHint with
			// it. The payload itself is not used there.
			_hintageTimedAction.DoTimedAction(o);
		}

		/// <summary>
		/// Builds one context snapshot and hands the same object to the hint manager, the hint view
		/// model and the prompt, in that order.
		/// </summary>
		private void						DoGenerateHint(object o)
		{
			IFunctionBuilderViewModelContext context = GetViewModelContext();
			HintManager.GenerateHint(context);
			HintViewModel.SetFromContext(context);
			Prompt.Update(context);
		}

		private void						HandleAutocompleteListUpdatedEvent(IEnumerable<string> keys)
		{
			// When ApiRegistrySettings does not enable override display, list updates are ignored
			// and no lookup is ever started.
			if (ApiRegistrySettings.FbFieldsCanHaveOverridesDisplay())
			{
				_autocompleteListUpdatedEventTimedAction.DoTimedAction(keys);
			}
		}

		/// <summary>
		/// Materialises the keys once, so the emptiness test and the background call see the same
		/// array. The lookup starts only if all of these hold: the field list is showing, there is
		/// at least one key, a token is being edited, its function has a Security-semantics
		/// parameter with a value, and that first value is not blank.
		/// </summary>
		private void						DoHandleAutocompleteListUpdated(IEnumerable<string> keys)
		{
			string[] updatedKeys = keys.ToArray();
			if (Autocomplete.CurrentAutocompleteDisplay == AutocompleteDisplayEnum.AcFieldList && updatedKeys.Any())
			{
				// NOTE: This is a bit of a hack as there is no way to ask Autocomplete the owner function
				IFbToken isEditToken = TokenHierarchyViewModel.GetDataModel(null).GetIsEditFbToken();
				if (isEditToken != null)
				{
					FunctionData functionData = MetadataHelper.GetFunctionData(isEditToken);
					IParameterMetadata securityParameter = functionData.GetParameterMetadata(ParameterSemanticsEnum.Security);
					if (securityParameter != null)
					{
						// The parameter data is looked up by its metadata and may be null, so it
						// is checked before its values are read.
						IParameterData securityParameterData = functionData.Parameters[securityParameter];
						if (securityParameterData != null && securityParameterData.Values.Any())
						{
							// Only the first value is used, even when the parameter holds several.
							string security = securityParameterData.Values.First().StringValue;
							if (!String.IsNullOrWhiteSpace(security))
							{
								// BeginInvoke on the delegate runs GetCanHaveOverridesForFields on
								// a thread-pool thread, so the UI thread does not wait for the
								// lookup. Both null arguments mean no completion callback and no
								// state.
								new Action<string, string[]>(GetCanHaveOverridesForFields).BeginInvoke(security, updatedKeys, null, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Called off the UI thread. It asks the lookup service which of the fields can have
		/// overrides, then rechecks that the host is still open and the field list still showing,
		/// because either may have changed during the lookup. Each current match gets
		/// CanHaveOverrides true exactly when its key is among the returned fields. For example,
		/// fields [A, B, C] with result [B] leaves B true and A and C false.
		/// </summary>
		private void						GetCanHaveOverridesForFields(string securityString, string[] fields)
		{
			Logger.GetCurrentClassLogger().Info($"GetCanHaveOverridesForFields s={securityString}, f={String.Join(",", fields)}");
			IEnumerable<string> fieldsThatCanHaveOverrides = FieldOverridesLookupService.GetFieldsThatCanHaveOverrides(fields, securityString);
			if (!Host.IsClosed && Autocomplete.CurrentAutocompleteDisplay == AutocompleteDisplayEnum.AcFieldList)
			{
				List<KeyDescriptionTupleViewModel> matches = Autocomplete.GetCurrentMatches().OfType<KeyDescriptionTupleViewModel>().ToList();
				Logger.GetCurrentClassLogger().Info($"GetCanHaveOverridesForFields m={String.Join(",", matches.Select(kdtvm => kdtvm.Key))}");
				// Contains enumerates the returned sequence again for each match.
				matches.ForEach(kdtvm => kdtvm.CanHaveOverrides = fieldsThatCanHaveOverrides.Contains(kdtvm.Key));
			}
		}

		/// <summary>
		/// Builds the context for hints and the prompt from the first selected token. FunctionToken
		/// is the selection itself when it is a function token, otherwise the function ancestor
		/// that GetParentOfType returns. EditToken is the first editing text token found by
		/// SelectedToken.EnumerateTokens().
		/// </summary>
		private IFunctionBuilderViewModelContext GetViewModelContext()
		{
			FunctionBuilderViewModelContext context = new FunctionBuilderViewModelContext
			{
				HostingApp = Host.HostingApp,
				SelectedToken = TokenHierarchyViewModel.GetMatchingTokens(tvm => tvm.IsSelected).FirstOrDefault(),
			};

			// With no selection, FunctionToken, EditToken and ParameterToken stay unset, but
			// HostingApp, adorner visibility and the autocomplete part are still filled in.
			if (context.SelectedToken != null)
			{
				context.FunctionToken = context.SelectedToken as IFbFunctionTokenViewModel ?? context.SelectedToken.GetParentOfType<IFbFunctionTokenViewModel>();
				context.EditToken = context.SelectedToken.EnumerateTokens().OfType<IFbTextTokenViewModel>().FirstOrDefault(tvm => tvm.IsEdit);
				context.ParameterToken = context.SelectedToken as IFbParameterTokenViewModel;
				// ParameterToken is the selection when it is a parameter token. For a selected
				// parameter id or value token it is that token's parent parameter. For any other
				// selection it stays null.
				if (context.ParameterToken == null)
				{
					if (context.SelectedToken is IFbParameterIdTokenViewModel fbParameterIdTokenViewModel)
					{
						context.ParameterToken = fbParameterIdTokenViewModel.GetParentOfType<IFbParameterTokenViewModel>();
					}
					if (context.ParameterToken == null)
					{
						if (context.SelectedToken is IFbParameterValueTokenViewModel fbParameterValueTokenViewModel)
						{
							context.ParameterToken = fbParameterValueTokenViewModel.GetParentOfType<IFbParameterTokenViewModel>();
						}
					}
				}
			}

			context.IsOptionalParameterContextMenuVisible = IsAdornerVisible;

			// Autocomplete fills in its part last, after the token fields above are set.
			Autocomplete.GetViewModelContext(context);
			return context;
		}

		private void						ReenableTextChangedEvents()
		{
			// Runs as the last UI step of ApplyUserActionContext. The matches are collected into a
			// list first because ForEach is a List<T> method.
			TokenHierarchyViewModel.GetMatchingTokens(t => t is FbTextTokenViewModel)
				.OfType<FbTextTokenViewModel>()
				.ToList()
				.ForEach(t => t.InhibitTextChangedEvents = false);
		}

		/// <summary>
		/// Order matters here. ActionManager gets this view model before any action is sent. The
		/// initial selection is made on the model hierarchy before the Initialize action carries
		/// that hierarchy. Preferences are read before the splash flag is tested.
		/// </summary>
		private void						PrivateInitialize(IFbTokenHierarchy tokenHierarchy = null)
		{
			Logger.GetLogger(this).Info("PrivateInitialize: " + VersionString);
			ActionManager.ViewModel = this;
			Prompt.Initialize();
            var userActionData = new UserActionData { UserAction = UserActionEnum.Initialize, TokenHierarchy = tokenHierarchy };

            // An initial selection is made only for a supplied hierarchy that has no selected
            // token yet; an existing selection is kept as it is.
            if (tokenHierarchy != null && tokenHierarchy.GetSelectedFbToken() == null)
            {
			    IFbTextToken tokenToSelect = null;
				// The hierarchy's first element counts only if it is a text block, which is then
				// selected and put into edit. Otherwise the first function's first parameter is
				// used.
				IFbTextBlockToken tokenHierarchyIsTextBlockToken = tokenHierarchy.FirstOrDefault() as IFbTextBlockToken;
				if (tokenHierarchyIsTextBlockToken != null)
				{
					tokenHierarchy.Select(tokenHierarchyIsTextBlockToken);
					tokenToSelect = tokenHierarchyIsTextBlockToken;
				}
				else
				{
					IFbFunctionToken firstFunctionToken = tokenHierarchy.GetFirstFbFunctionToken();
					if (firstFunctionToken != null)
					{
						IFbParameterToken firstParameterToken = firstFunctionToken.Parameters.FirstOrDefault();
						if (firstParameterToken != null)
						{
							// A multi-value parameter that already has values gets its first value
							// selected. Otherwise the parameter itself is selected. Either way
							// DoEditValue puts the parameter into edit.
							if (firstParameterToken.IsSupportsMultiValue && firstParameterToken.Values.Any())
							{
								IFbParameterValueToken firstParameterValueToken = firstParameterToken.Values.First();
								tokenHierarchy.Select(firstParameterValueToken);
								firstParameterToken.DoEditValue();
							}
							else
							{
								tokenHierarchy.Select(firstParameterToken);
								firstParameterToken.DoEditValue();
							}
						}
						else if (firstFunctionToken.FunctionIdToken != null)
						{
							tokenHierarchy.Select(firstFunctionToken.FunctionIdToken);
							tokenToSelect = firstFunctionToken.FunctionIdToken;
						}
					}
				}
				// Text block and function id tokens are put into edit through IsEdit. The
				// parameter branches already did that through DoEditValue, so tokenToSelect stays
				// null on those paths.
				if (tokenToSelect != null)
				{
					tokenToSelect.IsEdit = true;
				}
			}

			UserActionSender.SendUserAction(EventAggregator, userActionData);

			// Queues the warm-up on the dispatcher, so it runs after this method and the current
			// dispatcher work finish.
			WakeUpServices();
			PreferencesService.ReadPreferences();
			// The startup splash is shown once: ShowSplash is cleared and written back before the
			// splash event is published. Closing the splash also clears it, in
			// HandleEnumeratedSplashEvent.
			if (PreferencesService.Preferences.ShowSplash)
			{
				PreferencesService.Preferences.ShowSplash = false;
				PreferencesService.WritePreferences();
				EventAggregator.GetEvent<EnumeratedSplashEvent>().Publish(new EnumeratedSplashEventData(SplashEnum.Startup, true));
			}

			// Turns off prompt hints for HostingAppEnum.Word and turns them on for every other
			// host.
			Prompt.DoShowHint = !(Host.HostingApp == HostingAppEnum.Word);

			// Both menus are rebuilt on each full initialization, and each builder disposes the
			// menu it replaces.
			InitializeParameterContextMenu();
			InitializeTokenContextMenu();

			// An offline terminal gets an offline overlay with the top row hidden. Otherwise the
			// top row is shown and any earlier overlay is dismissed.
			if (Utilities.IsTerminalOffline())
			{
				ShowOverlay(new TerminalIsOfflineViewModel());
				IsTopRowControlsVisible = false;
			}
			else
			{
				IsTopRowControlsVisible = true;
				ShowOverlay(null);
			}
		}

		/// <summary>
		/// Builds three items. Each sends EditOptionalParameter for the selected token with Freight
		/// 1, 2 or 3, then hides the adorner; with no selected token, nothing happens. ActionGroup
		/// is what the per-context filter in ApplyUserActionContext tests.
		/// </summary>
		private void						InitializeParameterContextMenu()
		{
			ContextMenuViewModel contextMenu = Container.Resolve<ContextMenuViewModel>();
			contextMenu.AllMenuItems.Add(new ContextMenuItemViewModel
			{
				Header = "Function Overrides",
				ActionGroup = 1,
				ExecuteAction = () => 
				{
					IFbTokenViewModel selectedToken = TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.IsSelected);
					if (selectedToken != null)
					{
						UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = 1, OriginatingToken = selectedToken });
						ShowAdorner(false);
					}
				},
			});
			contextMenu.AllMenuItems.Add(new ContextMenuItemViewModel
			{
				Header = "Field Overrides",
				ActionGroup = 2,
				ExecuteAction = () =>
				{
					IFbTokenViewModel selectedToken = TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.IsSelected);
					if (selectedToken != null)
					{
						UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = 2, OriginatingToken = selectedToken });
						ShowAdorner(false);
					}
				},
			});
			contextMenu.AllMenuItems.Add(new ContextMenuItemViewModel
			{
				Header = "See Both",
				ActionGroup = 2,
				ExecuteAction = () =>
				{
					IFbTokenViewModel selectedToken = TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.IsSelected);
					if (selectedToken != null)
					{
						UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.EditOptionalParameter, Freight = 3, OriginatingToken = selectedToken });
						ShowAdorner(false);
					}
				},
			});
			// After the unfiltered pass, the first entry of MenuItems is selected. First() throws
			// InvalidOperationException if that list is empty.
			contextMenu.FilterMenuItems();
			contextMenu.Select(contextMenu.MenuItems.First());
			// Aborting the menu only hides the adorner.
			contextMenu.AbortAction = () => ShowAdorner(false);
			// The new menu is assigned, and bindings are notified, before the old one is disposed.
			ContextMenuViewModel priorContextMenu = ParameterContextMenu;
			ParameterContextMenu = contextMenu;
			if (priorContextMenu != null)
			{
				priorContextMenu.Dispose();
			}
		}

		/// <summary>
		/// Builds the insert-before, insert-after and delete items. Each carries its UserAction and
		/// sends it for the selected token, then hides the adorner. With no selected token, nothing
		/// happens.
		/// </summary>
		private void						InitializeTokenContextMenu()
		{
			ContextMenuViewModel contextMenu = Container.Resolve<ContextMenuViewModel>();
			contextMenu.AllMenuItems.Add(new ContextMenuItemViewModel
			{
				Header = "Add Token Before",
				UserAction = UserActionEnum.InsertToken,
				ExecuteAction = () =>
				{
					IFbTokenViewModel selectedToken = TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.IsSelected);
					if (selectedToken != null)
					{
						UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.InsertToken, OriginatingToken = selectedToken });
						ShowAdorner(false);
					}
				},
			});
			contextMenu.AllMenuItems.Add(new ContextMenuItemViewModel
			{
				Header = "Add Token After",
				UserAction = UserActionEnum.AppendToken,
				ExecuteAction = () =>
				{
					IFbTokenViewModel selectedToken = TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.IsSelected);
					if (selectedToken != null)
					{
						UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.AppendToken, OriginatingToken = selectedToken });
						ShowAdorner(false);
					}
				},
			});
			contextMenu.AllMenuItems.Add(new ContextMenuItemViewModel
			{
				Header = "Delete",
				UserAction = UserActionEnum.Delete,
				ExecuteAction = () =>
				{
					IFbTokenViewModel selectedToken = TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.IsSelected);
					if (selectedToken != null)
					{
						UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.Delete, OriginatingToken = selectedToken });
						ShowAdorner(false);
					}
				},
			});
			// Same unfiltered pass and first-item selection as the parameter menu; an empty
			// MenuItems would make First() throw.
			contextMenu.FilterMenuItems();
			contextMenu.Select(contextMenu.MenuItems.First());
			contextMenu.AbortAction = () => ShowAdorner(false);
			ContextMenuViewModel priorContextMenu = TokenContextMenu;
			TokenContextMenu = contextMenu;
			if (priorContextMenu != null)
			{
				priorContextMenu.Dispose();
			}
		}

		private void						WakeUpServices()
		{
			// BeginInvoke queues the call at the dispatcher's default priority on the captured
			// dispatcher, so initialization returns first.
			_dispatcher.BeginInvoke(new Action(WakeUpServicesAsync));
		}

		/// <summary>
		/// Warms up two set provider services by issuing one request each, built from a fixed
		/// function id and sample parameter values taken from the metadata, and passing null as the
		/// second argument. A metadata lookup that fails skips its request. The second request is
		/// issued only when the first function's metadata exists. Any exception is logged and
		/// swallowed, so a failed warm-up does not stop initialization.
		/// </summary>
		private void						WakeUpServicesAsync()
		{
			try
			{
				IStandardSetProviderAsyncService setOverridable = Container.Resolve<IStandardSetProviderAsyncService>(SetProviderServices.OverridableFieldMnemonics.ToString());
				if (MetadataHelper.Metadata.TryGetFunctionMetadata("BDH", out IFunctionMetadata bdh, false))
				{
					var fd = new FunctionData
					{
						CurrentParameterValue = "PX_OPEN",
						FunctionMetadata = bdh,
					};
					setOverridable.BeginGetValuesOfSet(fd, null);
					IStandardSetProviderAsyncService setSecurityMktSector = Container.Resolve<IStandardSetProviderAsyncService>(SetProviderServices.SecurityMarketSector.ToString());
					if (MetadataHelper.Metadata.TryGetMetadata("BDH", "Security", out IFunctionMetadata metadata, out IParameterMetadata parameterMetadata, false))
					{
						IFunctionData functionData = FunctionData.NewFrom(metadata, parameterMetadata, "IBM");
						setSecurityMktSector.BeginGetValuesOfSet(functionData, null);
					}
				}
			}
			catch (Exception e)
			{
				Logger.GetLogger(this).ErrorException("Error in WakeUpServicesAsync", e);
			}
		}

		private void						DiagnosticSummarizeState()
		{
			IFbTokenViewModel selectTokenViewModel = null;
			IFbTokenViewModel editTokenViewModel = null;
			List<ErrorInfo> errors = new List<ErrorInfo>();

			// The callback returns true for every token, so the walk covers the whole hierarchy.
			// When several tokens are selected or editing, the last one visited is kept.
			TokenHierarchyViewModel.Accept(
				vm =>
				{
					if (vm.IsSelected)
					{
						selectTokenViewModel = vm;
					}
					if (vm.IsEdit)
					{
						editTokenViewModel = vm;
					}
					if (vm.Errors.Count > 0)
					{
						errors.AddRange(vm.Errors);
					}
					return true;
				});

			string editText = String.Empty;

			if (editTokenViewModel != null)
			{
				StringBuilder specialKeysText = new StringBuilder("Special keys enabled=");
				int initial = specialKeysText.Length;
				// Tests the low four bits of SpecialKeysEnabled and appends the flag name of each
				// set bit, with commas between them. For example, a value of 5 has bits 0 and 2
				// set, so the flag names for 1 and 4 are appended.
				Enumerable.Range(0, 4).ToList().ForEach(
					i =>
					{
						if (((int)editTokenViewModel.SpecialKeysEnabled & (1 << i)) != 0)
						{
							if (specialKeysText.Length > initial)
							{
								specialKeysText.Append(',');
							}
							specialKeysText.Append((SpecialKeysEnabledFlags)(1 << i));
						}
					});
				editText = specialKeysText.ToString();
			}
		}

		/// <summary>
		/// Returns "None" for null. Otherwise it gives the runtime type name followed by the
		/// type-specific part.
		/// </summary>
		private string						GetSummary(IFbTokenViewModel viewModel)
		{
			if (viewModel != null)
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendFormat("Type: {0} ", viewModel.GetType().Name);
				AppendTypeSpecificSummary(viewModel, builder);
				return builder.ToString();
			}
			return "None";
		}

		/// <summary>
		/// Type tests run in order and the first match wins, which matters when a view model
		/// implements several of these interfaces. Value and text tokens recurse into their parent.
		/// A value token's summary therefore ends with its parameter's, as in "ParameterValue
		/// IsValueLiteral: True -&gt; Parameter Id: ...".
		/// </summary>
		private void						AppendTypeSpecificSummary(IFbTokenViewModel viewModel, StringBuilder b)
		{
			if (viewModel is IFbFunctionTokenViewModel fbFunctionTokenViewModel)
			{
				b.AppendFormat("FunctionId: {0}, ", String.IsNullOrWhiteSpace(fbFunctionTokenViewModel.FunctionIdToken.Text) ? "None" : fbFunctionTokenViewModel.FunctionIdToken.Text);
			}
			else if (viewModel is IFbFunctionIdTokenViewModel fbFunctionIdTokenViewModel)
			{
				b.AppendFormat("FunctionId: {0}, ", String.IsNullOrWhiteSpace(fbFunctionIdTokenViewModel.Text) ? "None" : fbFunctionIdTokenViewModel.Text);
			}
			else if (viewModel is IFbParameterIdTokenViewModel fbParameterIdTokenViewModel)
			{
				b.AppendFormat("ParameterId Text:{0}, IsValueLiteral={1} ", fbParameterIdTokenViewModel.Text ?? "<NULL>", fbParameterIdTokenViewModel.IsValueLiteral);
			}
			else if (viewModel is IFbParameterTokenViewModel fbParameterTokenViewModel)
			{
				b.AppendFormat("Parameter Id: {0}, Type: {1}, DoShowPrompt:{2}, DoShowParameterName:{3}, IsShowMenu:{4}, SupportsMV: {5} ",
					String.IsNullOrWhiteSpace(fbParameterTokenViewModel.ParameterId) ? "Unassigned" : fbParameterTokenViewModel.ParameterId,
					fbParameterTokenViewModel.ParameterType, fbParameterTokenViewModel.DoShowPrompt, fbParameterTokenViewModel.DoShowParameterName, fbParameterTokenViewModel.IsShowMenu, fbParameterTokenViewModel.IsSupportsMultiValue);
			}
			else if (viewModel is IFbParameterValueTokenViewModel fbParameterValueTokenViewModel)
			{
				if (fbParameterValueTokenViewModel.Parent is IFbParameterTokenViewModel parentParameterTokenViewModel)
				{
					b.AppendFormat("ParameterValue IsValueLiteral: {0} -> ", fbParameterValueTokenViewModel.IsValueLiteral);
					AppendTypeSpecificSummary(parentParameterTokenViewModel, b);
				}
				else
				{
					b.Append("Unparented ");
				}
			}
			else if (viewModel is IFbTextTokenViewModel fbTextTokenViewModel)
			{
				if (fbTextTokenViewModel.Parent != null)
				{
					AppendTypeSpecificSummary(fbTextTokenViewModel.Parent, b);
				}
				else
				{
					b.Append("Unparented ");
				}
			}
		}

		private void						Defocus(UserActionContext context)
		{
			Logger.GetLogger(this).Info("Defocus START.");
			// Visits every token and clears IsFocus wherever it is set, so no token keeps a focus
			// request.
			TokenHierarchyViewModel.Accept(
				vm =>
				{
					if (vm.IsFocus)
					{
						vm.IsFocus = false;
					}
					return true;
				});
			Logger.GetLogger(this).Info("Defocus DONE.");
		}

		/// <summary>
		/// A modal dialog gets first claim on focus through FocusModalDialogEvent. Its subscribers
		/// set DidFocusModalDialog on the shared data object, which is read right after Publish
		/// returns; this relies on Prism's default of running subscribers on the publisher thread.
		/// </summary>
		private void						FocusUpdate(UserActionContext context)
		{
			FocusModalDialogData focusModalDialogData = new FocusModalDialogData();
			EventAggregator.GetEvent<FocusModalDialogEvent>().Publish(focusModalDialogData);
			if (!focusModalDialogData.DidFocusModalDialog && !context.GiveAutocompleteFocus)
			{
				IFbTokenViewModel focusTokenViewModel = null;
				// The callback returns false once a focused token is found, which stops the walk
				// at the first one; only that token is asked to take focus.
				TokenHierarchyViewModel.Accept(
					vm =>
					{
						if (vm.IsFocus)
						{
							focusTokenViewModel = vm;
						}
						return focusTokenViewModel == null;
					});
				if (focusTokenViewModel != null)
				{
					Logger.GetLogger(this).Info("FocusUpdate DoRequestFocus() START.");
					focusTokenViewModel.DoRequestFocus();
					Logger.GetLogger(this).Info("FocusUpdate DoRequestFocus() DONE.");
				}
			}
		}

		/// <summary>
		/// Wires every event this view model reacts to. The setter of EventAggregator calls it, so
		/// it runs again on each non-null assignment.
		/// </summary>
		private void						SubscribeToEvents()
		{
			// Hands the loaded main view to the host so that it can start managing the window.
			EventAggregator.GetEvent<UiIsLoadedEvent>().Subscribe(mainView => Host.StartWindowManagement(mainView));
			EventAggregator.GetEvent<WindowSizeStableEvent>().Subscribe(HandleWindowSizeStableEvent);
			EventAggregator.GetEvent<EnumeratedSplashEvent>().Subscribe(HandleEnumeratedSplashEvent);
			EventAggregator.GetEvent<RemoveSubstituteUiEvent>().Subscribe(HandleRemoveSubstituteUiEvent);
			EventAggregator.GetEvent<UpdateHintDisplayEvent>().Subscribe(GenerateHintAfterDelay);
			EventAggregator.GetEvent<AutocompleteListUpdatedEvent>().Subscribe(HandleAutocompleteListUpdatedEvent);
			EventAggregator.GetEvent<ShowHelpDirectEvent>().Subscribe(ShowHelp);
			EventAggregator.GetEvent<ShowHelpOverlayEvent>().Subscribe(ShowHelpOverlay);
			EventAggregator.GetEvent<ShowFaqEvent>().Subscribe(ShowFaq);
			EventAggregator.GetEvent<StartProcessEvent>().Subscribe(StartProcess);
			EventAggregator.GetEvent<HostTitleChangedEvent>().Subscribe(
				o =>
				{
					HostTitleChanged();
				});
			EventAggregator.GetEvent<InitializeFunctionBuilderEvent>().Subscribe(Initialize);
			EventAggregator.GetEvent<EnableSaveFunctionEvent>().Subscribe(OnEnableSaveFunctionEvent);
		}

		/// <summary>
		/// Does nothing while the main grid is already visible. Otherwise it shows the grid again,
		/// sends a DoNothing user action through the normal pipeline and reapplies the host title.
		/// Unlike ShowOverlay(null), it leaves SubstituteUiViewModel unchanged.
		/// </summary>
		private void						HandleRemoveSubstituteUiEvent(object o)
		{
			if (!IsFbContentGridVisible)
			{
				IsFbContentGridVisible = true;
				UserActionSender.SendUserAction(EventAggregator, new UserActionData {UserAction = UserActionEnum.DoNothing});
				HostTitleChanged();
			}
		}

		private void						HandleWindowSizeStableEvent(object o)
		{
		}

		/// <summary>
		/// Only the closing of the startup splash is handled: ShowSplash is cleared and saved. Show
		/// requests and other splash kinds are ignored.
		/// </summary>
		private void						HandleEnumeratedSplashEvent(EnumeratedSplashEventData enumeratedSplashEventData)
		{
			if (!enumeratedSplashEventData.DoShow)
			{
				if (enumeratedSplashEventData.Splash == SplashEnum.Startup)
				{
					PreferencesService.Preferences.ShowSplash = false;
					PreferencesService.WritePreferences();
				}
			}
		}

		/// <summary>
		/// Runs the actions in list order. A SaveToTargetFailedException or
		/// FormatExpressionFailedException stops the remaining actions and shows its message in a
		/// message box. Any other exception propagates to ApplyUserActionContext.
		/// </summary>
		private void						DoViewModelActions(UserActionContext context)
		{
			try
			{
				context.ViewModelActions.ToList().ForEach(a => DoViewModelAction(a, context));
			}
			catch (SaveToTargetFailedException sftfe)
			{
				MessageBox.Show(sftfe.Message);
			}
			catch (FormatExpressionFailedException fefe)
			{
				MessageBox.Show(fefe.Message);
			}
		}

		/// <summary>
		/// Maps each action kind to one host or UI operation. action.Text carries the autocomplete
		/// text, help id or target depending on the kind, and kinds not listed here are ignored.
		/// </summary>
		private void						DoViewModelAction(FunctionBuilderViewModelAction action, UserActionContext context)
		{
			switch (action.Action)
			{
			case ViewModelActionEnum.SaveFunctionToTarget:
				SaveFunctionToTarget(context.TokenHierarchy);
				break;
			case ViewModelActionEnum.AbandonEditToTarget:
				AbandonEditToTarget(context.TokenHierarchy);
				break;
			case ViewModelActionEnum.Exit:
				CloseFunctionBuilder();
				break;
			case ViewModelActionEnum.CycleDisplayMode:
				CycleDisplayMode();
				break;
			case ViewModelActionEnum.SetAutocompleteText:
				// Records a selection whose key is the action's text, tagged as autocomplete text.
				AutocompleteActionOnSelect = new AutocompleteActionOnSelect { Selection = new KeyDescriptionTuple { Action = KeyDescriptionActionEnum.AutocompleteText, Key = action.Text } };
				break;
			case ViewModelActionEnum.ShowHelp:
				ShowHelp(action.Text);
				break;
			case ViewModelActionEnum.SetPreferredWindowsDimensions:
				Host.SetPreferredWindowDimensions();
				break;
			case ViewModelActionEnum.SwitchExcelTargetCell:
				Host.SwitchTarget(action.Text);
				break;
			}
		}

		/// <summary>
		/// For HostingAppEnum.Word, literal values are fixed before saving. After the host saves,
		/// the model hierarchy is cleared so the next edit starts from an empty hierarchy.
		/// </summary>
		private void						SaveFunctionToTarget(IFbTokenHierarchy tokenHierarchy)
		{
			if (Host.HostingApp == HostingAppEnum.Word)
			{
				MetadataHelper.FixLiteralValuesForWord(tokenHierarchy);
			}
			Host.SaveFunctionToTarget(tokenHierarchy);
			tokenHierarchy.Clear();
		}

		private void						AbandonEditToTarget(IFbTokenHierarchy tokenHierarchy)
		{
			// Same clearing as after a save, but the host abandons the edit instead of saving it.
			Host.AbandonEditToTarget(tokenHierarchy);
			tokenHierarchy.Clear();
		}

		/// <summary>
		/// Resets the visible state, then publishes the closing event followed by the close event.
		/// Cache clearing is queued on the calling thread's dispatcher so that it runs after the
		/// current handlers. Setting Host.IsClosed comes last, and ApplyUserActionContext checks it
		/// right after the view model actions to stop the rest of the update.
		/// </summary>
		private void						CloseFunctionBuilder()
		{
			IsAdornerVisible = false;
			SubstituteUiViewModel = null;
			OverlayContent = null;
			EventAggregator.GetEvent<FunctionBuilderClosingEvent>().Publish(new object());
			EventAggregator.GetEvent<CloseFunctionBuilderEvent>().Publish(new object());
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(ClearEventHandlerCaches));
			Host.IsClosed = true;
		}

		private void						ClearEventHandlerCaches()
		{
			TokenEventBehavior.ClearEventHandlerCache();
			TextBoxEventBehavior.ClearEventHandlerCache();
		}

		private void						CycleDisplayMode()
		{
			// All becomes ShowFormula, and any other mode, ShowFormula included, becomes All.
			TokenDisplayMode = (TokenDisplayMode == TokenDisplayModeEnum.All) ? TokenDisplayModeEnum.ShowFormula : TokenDisplayModeEnum.All;
		}

		private void						SwitchUiToPreferences()
		{
			// Preferences open only from the main grid, so they never replace an overlay that is
			// already shown.
			if (IsFbContentGridVisible)
			{
				ShowOverlay(Container.Resolve<UserPreferencesViewModel>());
			}
		}

		/// <summary>
		/// Display the specified help content in the terminal with an LPHP command.
		/// </summary> 
		/// <param name="bbHelpId">A valid Help ID, such as "BB-WTunedSrchTermsTab" 
		/// or "bbhelp://lphp_config_wtune_srch_terms_tab".</param>
		private void						ShowHelp(string bbHelpId)
		{
			try
			{
				Logger.GetLogger(this).Info("ShowHelp bbHelpId='{0}' Starting.", bbHelpId);
				// The null check throws inside the try, so a null id is logged and swallowed like
				// any other failure, and nothing is sent.
				if (bbHelpId == null)
				{
					throw new ArgumentNullException("bbHelpId");
				}
				// Angle brackets are removed from the id before it goes into the command; for
				// example, an id "A<B>" becomes "AB".
				string command = String.Format("LPHP DAPI:0:1 {0}<GO>", bbHelpId.Replace("<", String.Empty).Replace(">", String.Empty));
				BofaddinImports.SendTerminalCommandInterop("<cmdline>", 0);
				BofaddinImports.SendTerminalCommandInterop(command, 0);
				Logger.GetLogger(this).Info("ShowHelp bbHelpId='{0}' Done.", bbHelpId);
			}
			catch (Exception e)
			{
				Logger.GetLogger(this).ErrorException("ShowHelp Error", e);
			}
		}

		private void						ShowHelpOverlay(bool doShow)
		{
			// true shows a freshly resolved help jump page, and false dismisses any overlay.
			ShowOverlay(doShow ? Container.Resolve<HelpJumpPageViewModel>() : null);
		}

		private void						ShowFaq(bool doShow)
		{
			// The FAQ view model is loaded before it is shown, so its content is ready when the
			// overlay appears.
			if (doShow)
			{
				FaqViewModel vm = Container.Resolve<FaqViewModel>();
				vm.Load();
				ShowOverlay(vm);
			}
			else
			{
				ShowOverlay(null);
			}
		}

		/// <summary>
		/// null returns to the main grid. Any other view model hides the grid and becomes
		/// SubstituteUiViewModel. The title comes from the overlay when it implements
		/// IAlternativeTitleProvider; otherwise HostTitleChanged runs, which applies Host.Title
		/// only while the grid is visible. Showing a plain overlay therefore leaves the previous
		/// title in place.
		/// </summary>
		private void						ShowOverlay(BaseViewModel viewModel)
		{
			if (viewModel != null)
			{
				Logger.GetLogger(this).Info("ShowOverlay viewModel='{0}'.", viewModel.GetType().Name);
				IsFbContentGridVisible = false;
			}
			else
			{
				Logger.GetLogger(this).Info("ShowOverlay None.");
				IsFbContentGridVisible = true;
			}
			SubstituteUiViewModel = viewModel;
			if (viewModel is IAlternativeTitleProvider)
			{
				Title = ((IAlternativeTitleProvider)viewModel).GetTitle();
			}
			else
			{
				HostTitleChanged();
			}
		}

		/// <summary>
		/// Execute equivalent of CMD.EXE's START command
		/// </summary>
		private void						StartProcess(string command)
		{
			try
			{
				Logger.GetLogger(this).Info("StartProcess command='{0}' Starting.", command);
				// With a single string argument on .NET Framework, Process.Start uses the shell,
				// so a document path or URL opens in its associated program. Any failure is logged
				// and swallowed.
				Process.Start(command);
				Logger.GetLogger(this).Info("StartProcess command='{0}' Done.", command);
			}
			catch (Exception e)
			{
				Logger.GetLogger(this).ErrorException("StartProcess Error", e);
			}
		}

		private void						HostTitleChanged()
		{
			// The host title is copied only when a host exists, the main grid is showing and
			// window handling is Native; in any other case Title stays as it was.
			if (Host != null && IsFbContentGridVisible && WindowHandling == WindowHandlingEnum.Native)
			{
				Title = Host.Title;
			}
		}

		private void						OnEnableSaveFunctionEvent(bool doEnable)
		{
			// Applies the same rule as after a context: while the autocomplete subpanel is
			// visible, doEnable is ignored and OK stays enabled.
			SetOkAndCancelButtonState(doEnable);
		}

		#region Unit Test support

		private void DoTest()
		{
		}

		#endregion

		/// <summary>
		/// Releases the owned members through Dispose(true). Calling it more than once is harmless
		/// because of _isDisposed.
		/// </summary>
		public void							Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// _isDisposed is set before anything is released, so a second call returns at once. The
		/// action manager and the parameter context menu are released and set to null only when
		/// isDisposing is true.
		/// </summary>
		private void						Dispose(bool isDisposing)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
				Logger.GetLogger(this).Info("Disposing");
				if (isDisposing)
				{
					if (ActionManager != null)
					{
						ActionManager.Dispose();
						ActionManager = null;
					}
					if (ParameterContextMenu != null)
					{
						ParameterContextMenu.Dispose();
						ParameterContextMenu = null;
					}
				}
			}
		}
	}
}
