// Stand-in for SerilogTimings (timed operations written to Serilog): Operation, LevelledOperation and
// the SerilogTimings.Extensions logger extensions, with only the members the parts call.
// An operation starts a stopwatch; Complete() writes "<template> completed in <ms> ms" at the completion
// level, Abandon() (or disposing an operation that was neither completed nor cancelled) writes
// "<template> abandoned in <ms> ms" at the abandonment level, Cancel() writes nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using SerilogTimings.Extensions;

namespace SerilogTimings
{
    /// <summary>A timed operation that writes its outcome and duration to a Serilog logger.</summary>
    public partial class Operation : IDisposable
    {
        enum State { Running, Completed, Abandoned, Cancelled }

        const string OutcomeCompleted = "completed", OutcomeAbandoned = "abandoned";

        ILogger _target;
        readonly string _messageTemplate;
        readonly object[] _args;
        readonly Stopwatch _stopwatch;
        readonly LogEventLevel _completionLevel, _abandonmentLevel;
        readonly bool _autoCompleteOnDispose;
        State _state;
        Exception _exception;

        internal Operation(ILogger target, string messageTemplate, object[] args,
            LogEventLevel completionLevel, LogEventLevel abandonmentLevel, bool autoCompleteOnDispose = false)
        {
            _target = target ?? throw new ArgumentNullException(nameof(target));
            _messageTemplate = messageTemplate ?? throw new ArgumentNullException(nameof(messageTemplate));
            _args = args ?? new object[0];
            _completionLevel = completionLevel;
            _abandonmentLevel = abandonmentLevel;
            _autoCompleteOnDispose = autoCompleteOnDispose;
            _stopwatch = Stopwatch.StartNew();
        }

        /// <summary>Time elapsed since the operation began.</summary>
        public TimeSpan Elapsed => _stopwatch.Elapsed;

        /// <summary>Operation with completion at Information and abandonment at Warning, on <see cref="Log.Logger"/>.</summary>
        public static Operation Begin(string messageTemplate, params object[] args)
            => Log.Logger.BeginOperation(messageTemplate, args);

        /// <summary>Times a block that is always treated as completed when disposed.</summary>
        public static IDisposable Time(string messageTemplate, params object[] args)
            => Log.Logger.TimeOperation(messageTemplate, args);

        /// <summary>Chooses the levels used for completion and (optionally) abandonment.</summary>
        public static LevelledOperation At(LogEventLevel completion, LogEventLevel? abandonment = null)
            => new LevelledOperation(Log.Logger, completion, abandonment ?? (completion > LogEventLevel.Warning ? completion : LogEventLevel.Warning));

        internal static Operation Create(ILogger target, string messageTemplate, object[] args,
            LogEventLevel completion, LogEventLevel abandonment, bool autoComplete)
            => new Operation(target, messageTemplate, args, completion, abandonment, autoComplete);

        /// <summary>Marks the operation completed and writes its duration.</summary>
        public void Complete()
        {
            if (_state != State.Running) return;
            _state = State.Completed;
            Write(_target, _completionLevel, OutcomeCompleted);
        }

        /// <summary>Completes and adds a result property to the completion event.</summary>
        public void Complete(string resultPropertyName, object result, bool destructureObjects = false)
        {
            if (resultPropertyName == null) throw new ArgumentNullException(nameof(resultPropertyName));
            if (_state != State.Running) return;
            _state = State.Completed;
            Write(_target.ForContext(resultPropertyName, result, destructureObjects), _completionLevel, OutcomeCompleted);
        }

        /// <summary>Ends the operation without writing anything.</summary>
        public void Cancel()
        {
            _state = State.Cancelled;
            _stopwatch.Stop();
        }

        /// <summary>Marks the operation abandoned and writes its duration at the abandonment level.</summary>
        public void Abandon()
        {
            if (_state != State.Running) return;
            _state = State.Abandoned;
            Write(_target, _abandonmentLevel, OutcomeAbandoned);
        }

        /// <summary>Adds a property to the events written by this operation.</summary>
        public Operation EnrichWith(string propertyName, object value, bool destructureObjects = false)
        {
            _target = _target.ForContext(propertyName, value, destructureObjects);
            return this;
        }

        /// <summary>Adds enrichers to the events written by this operation.</summary>
        public Operation EnrichWith(ILogEventEnricher enricher)
        {
            _target = _target.ForContext(enricher);
            return this;
        }

        /// <summary>Attaches an exception to the abandonment event.</summary>
        public Operation SetException(Exception exception)
        {
            _exception = exception;
            return this;
        }

        public void Dispose()
        {
            if (_state != State.Running) return;
            if (_autoCompleteOnDispose) Complete();
            else Abandon();
        }

        void Write(ILogger target, LogEventLevel level, string outcome)
        {
            _stopwatch.Stop();
            var elapsed = _stopwatch.Elapsed.TotalMilliseconds;
            var args = _args.Concat(new object[] { outcome, elapsed }).ToArray();
            target.Write(level, outcome == OutcomeAbandoned ? _exception : null,
                _messageTemplate + " {Outcome:l} in {Elapsed:0.0} ms", args);
        }
    }

    /// <summary>Operation factory with chosen completion and abandonment levels.</summary>
    public partial class LevelledOperation
    {
        readonly ILogger _logger;
        readonly LogEventLevel _completion, _abandonment;

        internal LevelledOperation(ILogger logger, LogEventLevel completion, LogEventLevel abandonment)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _completion = completion;
            _abandonment = abandonment;
        }

        /// <summary>Begins an operation (never null; events below the logger's level are dropped by Serilog).</summary>
        public Operation Begin(string messageTemplate, params object[] args)
            => Operation.Create(_logger, messageTemplate, args, _completion, _abandonment, false);

        /// <summary>Times a block that is completed when disposed.</summary>
        public IDisposable Time(string messageTemplate, params object[] args)
            => Operation.Create(_logger, messageTemplate, args, _completion, _abandonment, true);
    }
}

namespace SerilogTimings.Extensions
{
    /// <summary>Operation extensions on a Serilog logger.</summary>
    public static partial class LoggerOperationExtensions
    {
        public static Operation BeginOperation(this ILogger logger, string messageTemplate, params object[] args)
            => Operation.Create(logger, messageTemplate, args, LogEventLevel.Information, LogEventLevel.Warning, false);

        public static IDisposable TimeOperation(this ILogger logger, string messageTemplate, params object[] args)
            => Operation.Create(logger, messageTemplate, args, LogEventLevel.Information, LogEventLevel.Warning, true);

        public static LevelledOperation OperationAt(this ILogger logger, LogEventLevel completion, LogEventLevel? abandonment = null)
            => new LevelledOperation(logger, completion, abandonment ?? (completion > LogEventLevel.Warning ? completion : LogEventLevel.Warning));
    }
}
