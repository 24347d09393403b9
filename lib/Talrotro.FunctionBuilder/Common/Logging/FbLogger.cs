using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;

namespace Talrotro.FunctionBuilder.Common.Logging
{
    /// <summary>
    /// Names loggers after their owner (a string is the name itself, any other object gives its type's
    /// full name) and takes them from NLog's LogManager, which caches them by name.
    /// </summary>
    public class FbLogger : IFbLogger
    {
        public FbClassLogger GetLogger(object owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }
            return new FbClassLogger(LogManager.GetLogger(owner as string ?? owner.GetType().FullName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FbClassLogger GetCurrentClassLogger()
        {
            Type type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            // Lambdas and iterators live in compiler-made nested classes; name the class that wrote them.
            while (type != null && type.DeclaringType != null && type.Name.StartsWith("<", StringComparison.Ordinal))
            {
                type = type.DeclaringType;
            }
            return new FbClassLogger(LogManager.GetLogger(type?.FullName ?? nameof(FbLogger)));
        }
    }
}
