// Stand-in for Serilog.Sinks.EventLog (the Windows Event Log sink for Serilog).
// The Windows Event Log cannot be reached in this build (no Windows, no event sources), so the sink
// below ACCEPTS every event, renders its text and computes its event id exactly as the real sink
// would prepare them, and then WRITES THEM NOWHERE. Only the members the parts call are here:
// IEventIdProvider and the LoggerSinkConfiguration.EventLog(...) extension.
using System;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog.Sinks.EventLog
{
    /// <summary>Computes the Windows event id for a log event.</summary>
    public interface IEventIdProvider
    {
        ushort ComputeEventId(LogEvent logEvent);
    }

    /// <summary>The event id provider used when the caller gives none: id 0 for every event.</summary>
    internal sealed partial class NullEventIdProvider : IEventIdProvider
    {
        public ushort ComputeEventId(LogEvent logEvent) => 0;
    }

    /// <summary>
    /// Sink that prepares each event as an Event Log entry (source, text, id) and discards it:
    /// there is no Windows Event Log here.
    /// </summary>
    internal sealed partial class EventLogSink : ILogEventSink
    {
        public string Source { get; }
        public string LogName { get; }
        public string MachineName { get; }
        readonly MessageTemplateTextFormatter _formatter;
        readonly IEventIdProvider _eventIdProvider;

        /// <summary>Number of events accepted (and discarded) so far.</summary>
        public long AcceptedEvents { get; private set; }

        public EventLogSink(string source, string logName, string machineName,
            MessageTemplateTextFormatter formatter, IEventIdProvider eventIdProvider)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            LogName = string.IsNullOrWhiteSpace(logName) ? "Application" : logName;
            MachineName = string.IsNullOrWhiteSpace(machineName) ? "." : machineName;
            _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
            _eventIdProvider = eventIdProvider ?? new NullEventIdProvider();
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));
            // Prepared as the entry would be, then dropped: nowhere to write it in this build.
            _eventIdProvider.ComputeEventId(logEvent);
            using (var text = new StringWriter())
                _formatter.Format(logEvent, text);
            AcceptedEvents++;
        }
    }
}

namespace Serilog
{
    using Serilog.Sinks.EventLog;

    /// <summary>The <c>WriteTo.EventLog(...)</c> configuration extension.</summary>
    public static partial class LoggerConfigurationEventLogExtensions
    {
        const string DefaultOutputTemplate = "{Message}{NewLine}{Exception}";

        public static LoggerConfiguration EventLog(
            this LoggerSinkConfiguration loggerConfiguration,
            string source,
            string logName = null,
            string machineName = ".",
            bool manageEventSource = false,
            string outputTemplate = DefaultOutputTemplate,
            IFormatProvider formatProvider = null,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
            IEventIdProvider eventIdProvider = null,
            string messageFormat = null)
        {
            if (loggerConfiguration == null) throw new ArgumentNullException(nameof(loggerConfiguration));
            if (string.IsNullOrWhiteSpace(source)) throw new ArgumentNullException(nameof(source));
            var template = messageFormat ?? outputTemplate ?? DefaultOutputTemplate;
            var formatter = new MessageTemplateTextFormatter(template, formatProvider);
            return loggerConfiguration.Sink(
                new EventLogSink(source, logName, machineName, formatter, eventIdProvider),
                restrictedToMinimumLevel);
        }
    }
}
