/*
 * Receives each UserActionEvent published on the event aggregator and turns it into a
 * UserActionContext, runs the processor pipelines for that action and input mode, applies the
 * result to the view model, publishes a hint refresh and asks the external value manager for
 * values. Initialize actions build the context from the token hierarchy carried in the action
 * data, while other actions take it from the view model and afterwards may start error and warning
 * checks asynchronously. A counter turns away overlapping calls, and pipelines rerun while a
 * processor requests a switch to another action. External value results return through a handler
 * installed on the manager and go to the view model.
 */
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ExternalValueManagement;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.ErrorsAndWarnings;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    public class UserActionManager : IUserActionHandler, IDisposable
    {
        private const int EXTERNAL_VALUE_COALESCENCE_TIMER_INTERVAL_IN_MS = 1000;

        private SubscriptionToken _userActionSubscription;
        /// <summary>
        /// Count of calls currently inside PrivateHandleUserAction; a value above 1 means a call
        /// overlaps another and is dropped.
        /// </summary>
        private int _concurrency;
        private IExternalValueManager _externalValueManager;
        /// <summary>
        /// Sequence number raised once per non-initialization action and passed to the error and
        /// warning check together with a way to read its latest value.
        /// </summary>
        private long _handleCallCounter;
        /// <summary>
        /// Lock held around ProcessActionContext for non-initialization actions and also handed to
        /// the error and warning processor.
        /// </summary>
        private object _syncObject = new object();
        private IFunctionBuilderViewModel _viewModel;

        public UserActionManager(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // The token is kept so Dispose can unsubscribe HandleUserAction.
            _userActionSubscription =
                EventAggregator.GetEvent<UserActionEvent>().Subscribe(HandleUserAction);
        }

        [Dependency]
        public IFbLogger Logger { get; set; }

        [Dependency]
        public IUserActionAnalyzer Analyzer { get; set; }

        [Dependency]
        public DispatcherFunctionProvider FunctionProvider { get; set; }

        [Dependency]
        public IExternalValueManager ExternalValueManager
        {
            get
            {
                return _externalValueManager;
            }
            set
            {
                _externalValueManager = value;
                // Installing the result handler here means values requested in
                // ProcessActionContext are delivered to HandleExternalValueManagerResults; the
                // setter needs a non-null manager.
                _externalValueManager.ResultHandler = HandleExternalValueManagerResults;
            }
        }

        [Dependency]
        public Metadata.Elements.Interfaces.IFunctionBuilderMetadata Metadata { get; set; }

        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        [Dependency]
        public IErrorsAndWarningsProcessor ErrorsAndWarningsProcessor { get; set; }

        [Dependency]
        public EditCancellationDataHolder EditCancellation { get; set; }

        public IFunctionBuilderViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // ErrorsAndWarningsProcessor must already be injected when ViewModel is assigned,
                // since the setter passes the view model on to it.
                ErrorsAndWarningsProcessor.ViewModel = _viewModel;
            }
        }

        public IEventAggregator EventAggregator { get; set; }

        public void HandleUserAction(UserActionData userActionData)
        {
            PrivateHandleUserAction(userActionData);
        }

        private void PrivateHandleUserAction(UserActionData userActionData)
        {
            // IncC
            int concurrency = Interlocked.Increment(ref _concurrency);

            try
            {
                TraceLogAndDebug($">>>>> PrivateHandleUserAction {userActionData.UserAction} from {(userActionData.OriginatingToken != null ? userActionData.OriginatingToken.GetType().Name : "NULL")} text='{userActionData.Text ?? "NULL"}'");


                // E.g. a second action arriving from another thread, or re-entered through the
                // event while one runs, sees 2 here and returns; the finally still brings the
                // count back to 1.
                if (_concurrency > 1)
                {
                    TraceLogAndDebug($"Concurrency Error {_concurrency}");
                    return;
                }
                if (userActionData.UserAction == UserActionEnum.Initialize)
                {
                    HandleInitializationAction(userActionData);
                }
                else
                {
                    HandleNonInitializationAction(userActionData);
                }
                TraceLogAndDebug("UserAction Complete");
            }
            catch (ArgumentException ae)
            {
                // Argument errors are logged and shown to the user in a message box; other
                // exceptions are only logged, so no exception leaves the handler.
                Logger.GetLogger(this).ErrorException("ArgumentException in UserActionManager.HandleUserAction", ae);
                MessageBox.Show(ae.Message);
            }
            catch (Exception e)
            {
                Logger.GetLogger(this).ErrorException("Exception in UserActionManager.HandleUserAction", e);
            }
            finally
            {
                // DecC
                Interlocked.Decrement(ref _concurrency);
            }
        }

        private void HandleInitializationAction(UserActionData userActionData)
        {
            // The hosting application is copied from the view model's host only while still
            // unknown, so the first initialization fixes it.
            if (MetadataHelper.HostingApp == HostingAppEnum.Unknown)
            {
                MetadataHelper.HostingApp = ViewModel.Host.HostingApp;
            }
            AutocompleteContext autocompleteContext = new AutocompleteContext
            {
                CurrentAutocompleteDisplay = AutocompleteDisplayEnum.AcInactive,
                Subdisplay = AutocompleteSubdisplayEnum.AcNone,
            };

            // Initialization uses the hierarchy carried by the action data, an inactive
            // autocomplete context and null in place of the on-select action, with false as the
            // last argument.
            UserActionContext context = Analyzer.CreateUserActionContext(userActionData.TokenHierarchy, userActionData, null, autocompleteContext, false);
            if (EditCancellation.Data != null)
            {
                // Any saved edit-cancellation text is cleared, so later comparisons against it
                // start from null.
                EditCancellation.Data.Text = null;
            }
            string msg = $">>>>> UserAction {userActionData.UserAction} from {(userActionData.OriginatingToken != null ? userActionData.OriginatingToken.GetType().Name : "NULL")} text='{userActionData.Text ?? "NULL"}' mode='{context.UserInputMode}'";

            TraceLogAndDebug(msg);
            ProcessActionContext(context);
            // The hierarchy is disposed after processing; the null-conditional tolerates actions
            // without one.
            userActionData.TokenHierarchy?.Dispose();
        }

        private void HandleNonInitializationAction(UserActionData userActionData)
        {
            long handleCallSequence = Interlocked.Increment(ref _handleCallCounter);

            Logger.GetLogger(this).Info("$$$$$$$$$$$$$$$$$$$$$$ HandleNonInitializationAction {0}", handleCallSequence);

            // Non-initialization actions rebuild the data model from the view model starting at
            // the originating token, and fill a fresh autocomplete context from the view model's
            // current state.
            IFbTokenHierarchy tokenHierarchy = ViewModel.TokenHierarchyViewModel.GetDataModel(userActionData.OriginatingToken);
            AutocompleteContext autocompleteContext = new AutocompleteContext();
            ViewModel.SetPropertiesInAutocompleteContext(autocompleteContext);

            UserActionContext context = Analyzer.CreateUserActionContext(tokenHierarchy, userActionData, ViewModel.AutocompleteActionOnSelect, autocompleteContext, ViewModel.Host.IsClosed);
            // Save availability mirrors the Ok button so processors such as
            // ConditionalSwitchFromActionOk can read it.
            context.IsSaveEnabled = ViewModel.IsOkButtonEnabled;

            // Text sent with the action is written into the edited text token before processing,
            // and only when it differs.
            if (userActionData.Text != null && context.EditToken is IFbTextToken textToken)
            {
                if (userActionData.Text != textToken.Text)
                {
                    textToken.Text = userActionData.Text;
                }
            }

            string originating = userActionData.OriginatingToken != null ? $" originating={userActionData.OriginatingToken.GetType().Name}" : string.Empty;
            // Used only for logging: falls back to the originating view model token's text, then
            // to the literal NULL.
            string text = userActionData.Text ?? (userActionData.OriginatingToken is IFbTextTokenViewModel txtTok ? txtTok.Text : "NULL");
            string optionalParameter = context.UserInputMode == UserInputModeEnum.EditOptionalParameterValue ? $" param id='{context.OptionalParameterId}' val='{context.OptionalParameterValue}'" : string.Empty;
            string literalValueEditor = $"LiteralValueEditor='{context.AutocompleteContext.IsLiteralValueEditorSelected}";
            string msg = $">>>>> UserAction {userActionData.UserAction} from {(userActionData.OriginatingToken != null ?  userActionData.OriginatingToken.GetType().Name : "NULL")} text='{text}' mode='{context.UserInputMode}'{optionalParameter} {originating} {literalValueEditor}";
            TraceLogAndDebug(msg);

            if (context.UserInputMode == UserInputModeEnum.Unknown)
            {
                TraceLogAndDebug($"ERROR: UserInputMode is Unknown for usr action {userActionData.UserAction}");
            }

            // Processing runs under the lock whose object is also passed to the error and warning
            // check below.
            lock (_syncObject)
            {
                ProcessActionContext(context);
            }

            // With no token left in edit, error and warning updates are started through the
            // delegate's BeginInvoke with this call's sequence number and a reader of the latest
            // counter; the return skips disposing the hierarchy, which the context handed to that
            // call still holds.
            if (context.EditToken == null)
            {
                new Action<UserActionContext, long, Func<long>, object>(ErrorsAndWarningsProcessor.UpdateErrorsAndWarnings)
                    .BeginInvoke(
                        context,
                        handleCallSequence,
                        () => Interlocked.Read(ref _handleCallCounter),
                        _syncObject,
                        null,
                        null);
                return;
            }

            context.TokenHierarchy?.Dispose();
        }

        private void ProcessActionContext(UserActionContext context)
        {
            if (context == null)
            {
                // Order matters: the pipelines complete the context before the view model applies
                // it, and external values are requested only after that.
                throw new ArgumentNullException(nameof(context));
            }
            UpdateUserActionContext(context);
            ViewModel.ApplyUserActionContext(context);
            EventAggregator.GetEvent<UpdateHintDisplayEvent>().Publish(null);
            RequestExternalValues(context);
        }

        private void UpdateUserActionContext(IUserActionContext context)
        { 
            // Each pass runs the pipeline for the current action, then the final pipeline; if
            // either leaves SwitchActionTo set, the next pass adopts it as the action. E.g. a
            // processor that turns Ok into DoNothing makes the loop run a second pass with
            // DoNothing's list.
            do
            {            
                context.IsVmUpdateRequired = true;

                // TextChanged passes ask for no view model update; every other action asks for
                // one, reset at the start of each pass.
                if (context.UserActionData.UserAction == UserActionEnum.TextChanged)
                {
                    context.IsVmUpdateRequired = false;
                }
            
                if (context.SwitchActionTo != null) {
                    context.UserActionData = context.SwitchActionTo;
                    context.SwitchActionTo = null;
                    string msg = $">>>>> SWITCH UserAction {context.UserActionData.UserAction} from {(context.UserActionData.OriginatingToken != null ? context.UserActionData.OriginatingToken.GetType().Name : "NULL")} text='{context.UserActionData.Text}' mode='{context.UserInputMode}'";
                    TraceLogAndDebug(msg);
                }

                // Functions registered for the exact input mode win; the Any-mode list is only a
                // fallback, and with neither the action is just logged.
                if (FunctionProvider.TryGetFunctions(context.UserActionData.UserAction, context.UserInputMode, out var functionList)) {
                    var pipeline = new ProcessActionPipeline(
                        context,
                        functionList,
                        FunctionProvider.GetFunctionOrNull,
                        Logger);
                    pipeline.Execute();
                }
                else if (FunctionProvider.TryGetFunctions(context.UserActionData.UserAction, UserInputModeEnum.Any, out var anyModeFunctionList))
                {
                    var pipeline = new ProcessActionPipeline(
                        context,
                        anyModeFunctionList,
                        FunctionProvider.GetFunctionOrNull,
                        Logger);
                    pipeline.Execute();
                }
                else
                {
                    Logger.GetLogger(this).Info("There is no function list for UserAction {0} and UserInputMode {1}", context.UserActionData.UserAction, context.UserInputMode);
                }

                // This final part refreshes some aspects of the view model.
                // We do it anyway, in any case, because the ProcessPipeline is supposed to address only on users' actions.
                // Threfore, some aspects unrelated to the user action not being managed there are left to forlow up.
                var finalize = new ProcessActionPipeline(
                    context,
                    FunctionProvider.GetFinalProcessingFunctions(),
                    FunctionProvider.GetFunctionOrNull,
                    Logger);
                finalize.Execute();

            }
            while (context.SwitchActionTo != null);
        }

        private void RequestExternalValues(UserActionContext context)
        {
            ExternalValueManager.RequestExternalValues(context);
        }

        private void HandleExternalValueManagerResults(IEnumerable<ExternalValue> externalValues)
        {
            // The results are enumerated once into a list so the logged values and those given to
            // the view model are the same items.
            var externalValueList = externalValues.ToList();
            externalValueList.ForEach(ev => Logger.GetLogger(this).Debug("############# Got value '{0}' for uid={1}, text={2}", ev.ResolvedValue, ev.UniqueIdentifier, ev.TextValue));
            ViewModel.SetExternalValues(externalValueList);
        }

        private void UnsubscribeAllEvents()
        {
            if (_userActionSubscription != null)
            {
                EventAggregator.GetEvent<UserActionEvent>().Unsubscribe(_userActionSubscription);
                // Clearing the token makes a repeated Dispose a no-op.
                _userActionSubscription = null;
            }
        }

        private void TraceLogAndDebug(string msg)
        {
            Logger.GetLogger(this).Trace(msg);
        }

        #region IDisposable Support

        /// <summary>
        /// Disposing only detaches from the user action event; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeAllEvents();
        }

        #endregion


    }
}
