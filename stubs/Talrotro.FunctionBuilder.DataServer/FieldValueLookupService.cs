// Stands in for the data server's value look-up: the current values of fields for a security.
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.ValueService;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>Each field's value for the security, "N.A" where the data has none.</summary>
    public class FieldValueLookupService : IFieldValueLookupAsyncService
    {
        public IAsyncResult BeginGetValuesForFields(string security, IEnumerable<string> fieldMnemonics)
        {
            var values = ServerData.Instance.FindSecurity(security)?.Values ?? new Dictionary<string, string>();
            var result = fieldMnemonics.Select(f => new FieldMnemonicValue
            {
                FieldMnemonic = f,
                FieldValue = values.TryGetValue(f, out var value) ? value : "N.A"
            }).ToList();
            return GenericAsyncResult<List<FieldMnemonicValue>>.CreateImmediateResult(security, result);
        }

        public IAsyncResult BeginGetValuesForFields(IFunctionData functionData, IEnumerable<string> fieldMnemonics)
        {
            return BeginGetValuesForFields(ServerData.GetSecurity(functionData), fieldMnemonics);
        }

        public IEnumerable<FieldMnemonicValue> EndGetValuesForFields(IAsyncResult asyncResult)
        {
            return ((GenericAsyncResult<List<FieldMnemonicValue>>)asyncResult).Result;
        }
    }
}
