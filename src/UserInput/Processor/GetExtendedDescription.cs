/*
 * Fetches the criteria behind a screener item and feeds them back as a DisplayExtendedDescription
 * user action. This happens when the parameter being edited uses the screener criteria async
 * service and the freight is a positive integer id. The service is resolved from the container by
 * that provider name, its values are collected off the calling thread, and the result is published
 * on the dispatcher this processor was created on.
 */
using System;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Unity;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.ScreenerService;

namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public class GetExtendedDescription : BaseUserActionProcessor
    {
        public override void UpdateContext(IUserActionContext context)
        {
            LogAndDebugWrite("GetExtendedDescription");

            var editParameterToken = context.EditToken.SeekUp<IFbParameterToken>();
            var id = context.UserActionData.Freight as int?;

            // A zero or negative id, or freight that is not an integer, starts no request.
            if (editParameterToken != null &&
                editParameterToken.ParameterId != null &&
                context.UserActionData.Freight is int && (int)context.UserActionData.Freight > 0)
            {
                IFunctionMetadata functionMetadata;
                IParameterMetadata parameterMetadata;
                if (MetadataHelper.Metadata.TryGetMetadata(editParameterToken.Function.FunctionId,
                                                           editParameterToken.ParameterId,
                                                           out functionMetadata, out parameterMetadata, false ) &&
                          parameterMetadata.AsyncValuesServiceProviderName == SetProviderServices.ScreenerCriteriaAsyncService.ToString())
                {
                    IAsyncService<int, IEnumerable<string>> service = Container.Resolve<IAsyncService<int, IEnumerable<string>>>(SetProviderServices.ScreenerCriteriaAsyncService.ToString());

                    // the service is blocking, so invoke the call in a job thread
                    var criteriaService = (ScreenerCriteriaAsyncService) service;

                    // Runs on a thread-pool thread through the delegate's BeginInvoke below.
                    Action<IAsyncResult> collectCriteria = iar =>
                     {
                         var criteria = service.EndGetValuesOfSet(iar).ToList();
                         // Example: id 7 with criteria A and B gives a tuple of 7 and a text
                         // holding the Criteria heading, then A and B, each on its own line.
                         var extendedDescriptionTuple = new Tuple<int, string>(id.Value, string.Format("Criteria:\n{0}", string.Join("\n", criteria)));
                         // Publishing goes through the captured dispatcher, so subscribers receive
                         // the event on that dispatcher's thread; Invoke waits until the publish
                         // has run.
                         _dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => EventAggregator.GetEvent<UserActionEvent>().Publish(new UserActionData
                                                                                                                                            {
                                                                                                                                                UserAction = UserActionEnum.DisplayExtendedDescription,
                                                                                                                                                Freight = extendedDescriptionTuple
                                                                                                                                            })));
                     };
                    // The asynchronous request is started here on the calling thread, and its
                    // result handle is handed to the collecting delegate.
                    collectCriteria.BeginInvoke(service.BeginGetValuesOfSet(id.Value), null, null);
                }

            }
        }

        /// <summary>
        /// Captured when the processor is constructed, so it belongs to the thread that created
        /// this instance.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    }
}
