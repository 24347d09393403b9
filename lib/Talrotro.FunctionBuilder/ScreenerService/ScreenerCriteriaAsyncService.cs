using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Interfaces;

namespace Talrotro.FunctionBuilder.ScreenerService
{
    /// <summary>
    /// Looks up the criteria lines of a saved screen by its id. The data server's client derives
    /// from it; the builder registers it as an <see cref="IAsyncService{TArg,TResult}"/> named
    /// "ScreenerCriteriaAsyncService".
    /// </summary>
    public abstract class ScreenerCriteriaAsyncService : IAsyncService<int, IEnumerable<string>>
    {
        public abstract IAsyncResult BeginGetValuesOfSet(int screenId);

        public abstract IEnumerable<string> EndGetValuesOfSet(IAsyncResult iar);
    }
}
