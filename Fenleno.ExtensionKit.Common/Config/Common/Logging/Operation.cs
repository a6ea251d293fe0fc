/*
 * Times a logged operation and is meant to be used in a using block. The constructor starts a
 * stopwatch and logs "started". Dispose stops the clock and logs the elapsed time, unless Cancel
 * was called first. The start and cancel messages use the start log level, and the completion
 * message uses the end log level.
 */
using NLog;
using System;
using System.Diagnostics;

namespace Fenleno.ExtensionKit.Common.Config.Common.Logging
{
    public class Operation : IDisposable
    {
        private readonly Logger _logger;
        private readonly string _operationName;
        private readonly Stopwatch _stopwatch;
        private readonly LogLevel _startLogLevel;
        private readonly LogLevel _endLogLevel;
        private bool _isDisposed;
        private bool _isCanceled;

        public Operation(Logger logger, string operationName, LogLevel startLogLevel, LogLevel endLogLevel)
        {
            _logger = logger;
            _operationName = operationName;
            _stopwatch = Stopwatch.StartNew();
            _isCanceled = false;

            _startLogLevel = startLogLevel;
            _endLogLevel = endLogLevel;

            _logger.Log(_startLogLevel, _operationName + " started");
        }

        // Mark as cancelled
        public void Cancel()
        {
            _isCanceled = true;

            _logger.Log(_startLogLevel, _operationName + " cancelled");
        }

        /// <summary>
        /// This can also be called directly while the stopwatch is still running. In that case
        /// Dispose logs completion a second time unless the operation was cancelled.
        /// </summary>
        public void Complete()
        {
            _logger.Log(_endLogLevel, $"{_operationName} completed in {_stopwatch.Elapsed}");
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _isDisposed flag makes repeated Dispose calls do nothing, so completion is
            // logged at most once through disposal.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _stopwatch.Stop();

                    // A cancelled operation still has its stopwatch stopped, but no completion
                    // line is logged.
                    if (!_isCanceled)
                    {
                        Complete();
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
