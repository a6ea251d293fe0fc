/*
 * Times a named unit of work and logs its start and its outcome through NLog, tied to a
 * System.Diagnostics Activity. The constructor starts a child of the current activity, or a root
 * activity if there is none, and logs the start. Complete, Cancel and Fail each log the elapsed
 * time, stop the activity and restore the previous current activity. Dispose calls Complete if
 * none of the three was called, so a using block logs completion by default. TraceId and SpanId
 * are pushed into NLog's scope only around each log call.
 */
using System;
using System.Diagnostics;
using NLog;

namespace Fenleno.VAF.Logging
{
    public class Operation : IDisposable
    {
        /// <summary>
        /// Scope property names under which the activity's trace and span identifiers appear in log
        /// events.
        /// </summary>
        private const string TraceIdKey = "TraceId";
        private const string SpanIdKey = "SpanId";

        private readonly ILogger _logger;
        private readonly LogLevel _logLevel;
        private readonly string _operationName;
        private readonly Activity _activity;
        /// <summary>
        /// Activity that was current before this operation, restored when the operation ends.
        /// </summary>
        private readonly Activity _previousActivity;
        private bool _isDisposed;
        private bool _isCancelled;
        private bool _isCompleted;
        private bool _isFailed;

        public Operation(ILogger logger, string operationName, LogLevel logLevel, ActivitySource activitySource, ActivityKind activityKind)
        {
            _logger = logger;
            _operationName = operationName;
            _logLevel = logLevel;
            _isCancelled = false;
            _isCompleted = false;
            _isFailed = false;

            // Captured before StartActivity, because starting an activity replaces
            // Activity.Current.
            _previousActivity = Activity.Current;
            // StartActivity returns null when no listener samples the source. Every later use of
            // _activity is therefore null-guarded, and the pushed identifiers become null.
            _activity = _previousActivity?.Context is { } parentContext
                ? activitySource.StartActivity(operationName, activityKind, parentContext)
                : activitySource.StartActivity(operationName, activityKind);

            // The identifiers are removed from the scope again when the using blocks end, so only
            // this log event carries them.
            using (ScopeContext.PushProperty(TraceIdKey, _activity?.TraceId.ToString()))
            using (ScopeContext.PushProperty(SpanIdKey, _activity?.SpanId.ToString()))
            {
                _logger.Log(_logLevel, @"{OperationName} started", _operationName);
            }
        }

        
        /// <summary>
        /// Marks the operation cancelled, so Dispose will not log it as completed.
        /// </summary>
        public void Cancel()
        {
            _isCancelled = true;
            
            using (ScopeContext.PushProperty(TraceIdKey, _activity?.TraceId.ToString()))
            using (ScopeContext.PushProperty(SpanIdKey, _activity?.SpanId.ToString()))
            {
                // Duration is the current UTC time minus the activity start, or TimeSpan.Zero when
                // no activity was created. For example, an activity started at 10:00:00.000 and
                // cancelled at 10:00:02.500 logs 00:00:02.5.
                _logger.Log(_logLevel, @"{OperationName} cancelled in {OperationDuration}", _operationName, _activity?.StartTimeUtc is { } ? DateTime.UtcNow - _activity.StartTimeUtc : TimeSpan.Zero);
            }
            _activity?.Stop();
            Activity.Current = _previousActivity;
        }

        /// <summary>
        /// Marks the operation failed, so Dispose will not log it as completed.
        /// </summary>
        public void Fail()
        {
            _isFailed = true;
            
            using (ScopeContext.PushProperty(TraceIdKey, _activity?.TraceId.ToString()))
            using (ScopeContext.PushProperty(SpanIdKey, _activity?.SpanId.ToString()))
            {
                // Logged at Warn no matter which level was given to the constructor.
                _logger.Log(LogLevel.Warn, @"{OperationName} failed in {OperationDuration}", _operationName, _activity?.StartTimeUtc is { } ? DateTime.UtcNow - _activity.StartTimeUtc : TimeSpan.Zero);
            }
            _activity?.Stop();
            Activity.Current = _previousActivity;
        }

        public void Complete()
        {
            _isCompleted = true;
            
            using (ScopeContext.PushProperty(TraceIdKey, _activity?.TraceId.ToString()))
            using (ScopeContext.PushProperty(SpanIdKey, _activity?.SpanId.ToString()))
            {
                _logger.Log(_logLevel, @"{OperationName} completed in {OperationDuration}", _operationName, _activity?.StartTimeUtc is { } ? DateTime.UtcNow - _activity.StartTimeUtc : TimeSpan.Zero);
            }
            _activity?.Stop();
            Activity.Current = _previousActivity;
        }

        /// <summary>
        /// Runs at most once because of _isDisposed. Complete is only called when disposing is
        /// true, and only if no outcome was recorded earlier.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._isDisposed)
                return;
            
            if(disposing)
            {
                if (!this._isCancelled && !this._isFailed && !this._isCompleted)
                {
                    Complete();
                }
            }
            this._isDisposed = true;
        }

        /// <summary>
        /// Calls the disposing path and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
