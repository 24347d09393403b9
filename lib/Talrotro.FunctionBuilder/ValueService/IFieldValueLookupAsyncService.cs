using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;

namespace Talrotro.FunctionBuilder.ValueService
{
    /// <summary>The current values of fields for a security, asked for in the Begin/End pattern (End blocks until they arrive).</summary>
    public interface IFieldValueLookupAsyncService
    {
        IAsyncResult BeginGetValuesForFields(string security, IEnumerable<string> fieldMnemonics);

        /// <summary>For the security of the function's data.</summary>
        IAsyncResult BeginGetValuesForFields(IFunctionData functionData, IEnumerable<string> fieldMnemonics);

        IEnumerable<FieldMnemonicValue> EndGetValuesForFields(IAsyncResult asyncResult);
    }
}
