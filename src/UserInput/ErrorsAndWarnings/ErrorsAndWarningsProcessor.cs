using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Errors;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Parsers.Interfaces;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.ExternalValueManagement;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;
using Talrotro.FunctionBuilder.Metadata.Data;

namespace Talrotro.FunctionBuilder.UI.UserInput.ErrorsAndWarnings
{
    /// <summary>
    /// This is a processing class to calculate and apply errors and warnings to a token hierarchy.
    /// </summary>
    public class ErrorsAndWarningsProcessor : IErrorsAndWarningsProcessor
    {
        /// <summary>
        /// Pause before computing errors, so a quick run of edits makes only the last call do the
        /// work.
        /// </summary>
        private const int UpdateErrorsAndWarningsDelayInMs = 750;
        /// <summary>
        /// Upper bound on waiting for external values; after this, errors are computed without
        /// them.
        /// </summary>
        private const int ExternalValuesTimeoutInMs = 2000;

        #region Properties

        [Dependency]
        public IFbLogger Logger { get; set; }
        [Dependency]
        public IFunctionBuilderMetadata Metadata { get; set; }
        [Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }
        [Dependency]
        public IExternalValueService ExternalValueService { get; set; }
        public IFunctionBuilderViewModel ViewModel { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// This method is in charge of updating errors and warnings of the function builder user control,
        /// which will display errors and warnings accordingly.
        /// For now, just handles function tokens.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="handleCallCounter"></param>
        /// <param name="getMasterHandleCallCounter">Is a function that calculates the last valid call counter</param>
        /// <param name="synchronizationObject">This is the object to lock to try to avoid consistency errors</param>
        public void UpdateErrorsAndWarnings(UserActionContext context, long handleCallCounter, Func<long> getMasterHandleCallCounter, object synchronizationObject)
        {
            // Before doing anything, wait for a few miliseconds to check if another handle came in.
            Thread.Sleep(UpdateErrorsAndWarningsDelayInMs);

            // Once next milliseconds have passed, check if another handle call has been queued
            long callCounter = getMasterHandleCallCounter();

            // If another handle call has been queued, there is no need for correction and the most-recently-queued task does the thing.
            // Errors are only calculated when there is no edit token.
            if (handleCallCounter == callCounter && context.EditToken == null)
            {
                // Now, query external values
                List<ExternalValue> externalValues = GetExternalValuesSynchronous(context);

                // At this point, a new handle call has not been queued, this is the effect of a change in context.
                // Update error and warnings
                // Let's gather all function tokens
                var functionTokens = context.TokenHierarchy.GetTokensOfType<IFbFunctionToken>().ToList();
                // Each function is checked on its own; one with no errors has the errors its view
                // model shows cleared.
                foreach (IFbFunctionToken functionToken in functionTokens)
                {
                    // Skip if no function id is present
                    if (String.IsNullOrEmpty(functionToken.FunctionId))
                    {
                        continue;
                    }

                    // Get metadata for this functiontoken
                    FunctionData functionData = this.MetadataHelper.GetFunctionData(functionToken);

                    // Let's apply the external values
                    ApplyExternalValues(externalValues, functionData);

                    // Fills the errors on functionData in place; the result read on the next line
                    // comes from functionData, not from a return value.
                    this.Metadata.GetFunctionErrors(functionToken.FunctionId, functionData);
                    this.ApplyErrors(functionData, handleCallCounter, getMasterHandleCallCounter, synchronizationObject);
                }
            }

            if (context.TokenHierarchy != null)
            {
                // Finally dispose the IFbTokenHierarchy passed as a copy.
                context.TokenHierarchy.Dispose();
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Pushes errors up the token's view-model.
        /// </summary>
        /// <param name="functionData">The function data with calculated errors and warnings of all the tokens involved.</param>
        /// <param name="handleCallCounter"></param>
        /// <param name="getMasterHandleCallCounter"></param>
        /// <param name="synchronizationObject"></param>
        private void ApplyErrors(FunctionData functionData, long handleCallCounter, Func<long> getMasterHandleCallCounter, object synchronizationObject)
        {
            // The view model is matched by unique identifier, since the hierarchy here is a copy
            // and its token objects are not the ones the view shows.
            IFbFunctionTokenViewModel functionTokenViewModel = ViewModel.TokenHierarchyViewModel.GetFirstMatchingToken(tvm => tvm.UniqueIdentifier == functionData.UniqueIdentifier) as IFbFunctionTokenViewModel;
            if (functionTokenViewModel != null)
            {
                // Set the function errors on the view model, even when there are none, which
                // clears errors shown earlier.
                IEnumerable<ErrorInfo> functionErrorInfos = functionData.Errors.Select(mde => mde.GetErrorInfo());
                // The counter is checked again under the lock just before each set, so a newer
                // call that started during the work stops older results from overwriting its
                // own.
                lock (synchronizationObject)
                {
                    if (getMasterHandleCallCounter() != handleCallCounter)
                    {
                        // Another handle call has been queued. Therefore, there is no need our portion of the task.
                        return;
                    }

                    functionTokenViewModel.SetErrors(functionErrorInfos);
                }

                // Set the errors on parameters
                foreach (IParameterMetadata parameterMetadata in functionData.Parameters.Keys)
                {
                    IParameterData parameterData = functionData.Parameters[parameterMetadata];
                    IFbParameterTokenViewModel parameterTokenViewModel = functionTokenViewModel.GetFirstMatchingToken(tvm => tvm.UniqueIdentifier == parameterData.UniqueIdentifier) as IFbParameterTokenViewModel;
                    if (parameterTokenViewModel != null)
                    {
                        // The parameter's errors are set even when the list is empty, which clears
                        // errors shown earlier.
                        IEnumerable<ErrorInfo> errorInfos = parameterData.Errors.Select(mde => mde.GetErrorInfo());
                        lock (synchronizationObject)
                        {
                            if (getMasterHandleCallCounter() != handleCallCounter)
                            {
                                // Another handle call has been queued. Therefore, there is no need our portion of the task.
                                return;
                            }

                            parameterTokenViewModel.SetErrors(errorInfos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the service does not finish within the timeout or gives no result; the
        /// task is not cancelled and carries on in the background.
        /// </summary>
        private List<ExternalValue> GetExternalValuesSynchronous(UserActionContext context)
        {
            List<ExternalValue> externalValues = null;

            IEnumerable<ExternalValue> externalValueRequests = ExternalValueManager.GetExternalValuesRequests(context);
            Task<IEnumerable<ExternalValue>> task = this.ExternalValueService.GetExternalValueAsync(externalValueRequests);
            if(task.Wait(ExternalValuesTimeoutInMs) && task.Result != null)
            {
                externalValues = task.Result.ToList();
            }
            return externalValues;
        }

        /// <summary>
        /// A resolved value replaces the text only when it is non-blank and differs from the typed
        /// text, and only for value data that already has a non-blank string.
        /// </summary>
        private void ApplyExternalValues(IEnumerable<ExternalValue> externalValues, FunctionData functionData)
        {
            if (externalValues != null)
            {
                externalValues.Where(ev => !string.IsNullOrWhiteSpace(ev.ResolvedValue) && !string.Equals(ev.TextValue, ev.ResolvedValue)).ToList().ForEach(ev =>
                {
                    IParameterValueData parameterValueData = functionData.GetParameterValueData(ev.UniqueIdentifier);
                    if(parameterValueData != null && !string.IsNullOrWhiteSpace(parameterValueData.StringValue))
                    {
                        string oldValue = parameterValueData.StringValue;
                        parameterValueData.StringValue = ev.ResolvedValue;
                    }
                });
            }
        }

        #endregion

        #region Logging Methods

        /// <summary>Logs a message through the logger.</summary>
        /// <param name="format">The format.</param>
        /// <param name="items">The items.</param>
        private void TraceLogAndDebug(string format, params object[] items)
        {
            TraceLogAndDebug(string.Format(format, items));
        }

        /// <summary>Logs a message through the logger.</summary>
        /// <param name="msg">The message.</param>
        private void TraceLogAndDebug(string msg)
        {
            Logger.GetLogger(this).Trace(msg);
        }

        #endregion               
    }
}
