using System;
using NLog;

namespace Talrotro.FunctionBuilder.Common.Logging
{
    /// <summary>
    /// The logger of one class or name, writing through NLog. Messages given with arguments are
    /// formatted as by string.Format; messages without arguments are written as they are.
    /// </summary>
    public class FbClassLogger
    {
        private readonly Logger _logger;

        public FbClassLogger(Logger logger)
        {
            _logger = logger;
        }

        public void Trace(string message)
        {
            _logger.Trace(message);
        }

        public void Debug(string format, params object[] args)
        {
            _logger.Debug(format, args);
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Info(string format, params object[] args)
        {
            _logger.Info(format, args);
        }

        public void Warn(string message)
        {
            _logger.Warn(message);
        }

        public void Warn(string format, params object[] args)
        {
            _logger.Warn(format, args);
        }

        public void Error(string message)
        {
            _logger.Error(message);
        }

        public void ErrorException(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }
    }
}
