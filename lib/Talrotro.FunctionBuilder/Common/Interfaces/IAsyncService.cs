using System;

namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    /// <summary>A look-up service in the Begin/End pattern: values of the set that <typeparamref name="TArg"/> names.</summary>
    public interface IAsyncService<in TArg, out TResult>
    {
        IAsyncResult BeginGetValuesOfSet(TArg arg);

        TResult EndGetValuesOfSet(IAsyncResult iar);
    }
}
