/*
 * Adds optional parameters to a function's metadata from a set provider's answer for a value. The
 * provider is resolved by name through the injected factory and called synchronously, and each new
 * key becomes a ParameterMetadata appended to the function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Services.DynamicParameter
{
    /// <summary>
    /// Asks the set provider registered under the function's (or else its first parameter's)
    /// OptionalParameterProviderServiceName for the parameter ids that go with the value, and adds
    /// those the function lacks as optional parameters, described by the tuple's description.
    /// </summary>
    public class DynamicParameterService : IDynamicParameterService
    {
        private readonly Func<string, IStandardSetProviderAsyncService> _resolveService;

        public DynamicParameterService(Func<string, IStandardSetProviderAsyncService> resolveService)
        {
            _resolveService = resolveService;
        }

        public void GetParameterMetadata(IFunctionMetadata functionMetadata, string value)
        {
            // The function's own provider name takes precedence, else the first parameter in order
            // with a non-blank name; for example a blank function name and parameters with null
            // and 'X' give 'X'.
            var providerName = new[] { functionMetadata.OptionalParameterProviderServiceName }
                .Concat(functionMetadata.Parameters.Select(p => p.OptionalParameterProviderServiceName))
                .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));
            // With no name anywhere the metadata is left unchanged.
            if (providerName == null)
            {
                return;
            }

            var provider = _resolveService(providerName);
            var functionData = new FunctionData { FunctionMetadata = functionMetadata, CurrentParameterValue = value };
            // End is called directly on Begin's result, so this blocks until the provider answers.
            var ids = provider.EndGetValuesOfSet(provider.BeginGetValuesOfSet(functionData, null)).ToList();
            // Blank keys and ids the function already resolves are skipped.
            foreach (var kdt in ids.Where(kdt => !string.IsNullOrWhiteSpace(kdt.Key) && !functionMetadata.TryGetParameterMetadata(kdt.Key, out _)))
            {
                // A missing description falls back to the key as the long description.
                var element = new XElement("Parameter", new XAttribute("Id", kdt.Key), new XAttribute("LongDescription", kdt.Description ?? kdt.Key));
                functionMetadata.Parameters.Add(new ParameterMetadata(element, functionMetadata, new Dictionary<string, XElement>(), _resolveService));
            }
        }
    }
}
