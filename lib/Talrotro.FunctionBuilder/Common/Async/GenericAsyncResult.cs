using System;
using System.Threading;

namespace Talrotro.FunctionBuilder.Common.Async
{
    /// <summary>
    /// An <see cref="IAsyncResult"/> that carries its result. Either it is filled by its creator (often
    /// copying the state of an inner call), or <see cref="CreateImmediateResult"/> makes one that is
    /// already complete.
    /// </summary>
    public class GenericAsyncResult<T> : IAsyncResult
    {
        public bool IsCompleted { get; set; }

        public WaitHandle AsyncWaitHandle { get; set; }

        public object AsyncState { get; set; }

        public bool CompletedSynchronously { get; set; }

        /// <summary>True when the result holds default values rather than values found for a typed text.</summary>
        public bool IsDefaultResults { get; set; }

        public T Result { get; set; }

        public static GenericAsyncResult<T> CreateImmediateResult(object asyncState, T result)
        {
            return new GenericAsyncResult<T>
            {
                IsCompleted = true,
                CompletedSynchronously = true,
                AsyncWaitHandle = new ManualResetEvent(true),
                AsyncState = asyncState,
                Result = result
            };
        }
    }
}
