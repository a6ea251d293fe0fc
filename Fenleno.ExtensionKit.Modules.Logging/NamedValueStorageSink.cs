/*
 * Serilog batched sink that keeps a bounded, per-module history of log events in the vault's named
 * value storage. Each batch is filtered down to events at Information or above that carry a
 * ModuleKey property, and these are converted to ModuleEvent records and grouped by module name.
 * Each group is merged with the JSON list already stored under "<module>Events" in the configured
 * namespace, cut to the newest entries, and written back. The extension class registers the sink
 * behind a PeriodicBatchingSink sized from dashboard settings, reads stored event lists, and
 * renders messages with exception text appended.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Events;
using Serilog.Sinks.PeriodicBatching;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.VaultApplication;
using Fenleno.ExtensionKit.Modules.Logging.Helpers;

namespace Fenleno.ExtensionKit.Modules.Logging
{
    public class NamedValueStorageSink : IBatchedLogEventSink
    {
        readonly IFormatProvider _formatProvider;
        readonly Vault _vault = null;
        /// <summary>
        /// Upper bound on how many events stay stored per module after each merge.
        /// </summary>
        private readonly int _numberOfEventsToKeep;
        /// <summary>
        /// Rendered messages longer than this are truncated to this many characters.
        /// </summary>
        private readonly int _maxMessageLength;
        readonly string _nvsNamespace;

        public NamedValueStorageSink(Vault vault, IFormatProvider formatProvider, string nvsNamespace, int numberOfEventsToKeep, int maxMessageLength)
        {
            _formatProvider = formatProvider;
            _numberOfEventsToKeep = numberOfEventsToKeep;
            _vault = vault;
            _maxMessageLength = maxMessageLength;
            _nvsNamespace = nvsNamespace;
        }

        /// <summary>
        /// Emit a batch of log events to the NVS
        /// Use of NVS as a logging target requires that frequenct
        /// batches are emitted with a short timeout, because
        /// an exclusive lock is held on the vault's NVS while
        /// this happens
        /// </summary>
        /// <param name="batch">The events to emit</param>
        public Task EmitBatchAsync(IEnumerable<LogEvent> batch)
        {
            // Materialized once so the null/empty check and the grouping loop enumerate the batch
            // a single time.
            var logEvents = batch?.ToList();
            if (logEvents == null || !logEvents.Any())
            {
                return Task.FromResult(0);
            }

            Dictionary<string, List<ModuleEvent>> batchEvents = new Dictionary<string, List<ModuleEvent>>();
            foreach (var logEvent in logEvents)
            {
                if (TryGetModuleEvent(logEvent, out var moduleName, out var moduleEvent))
                {
                    if (string.IsNullOrWhiteSpace(moduleName))
                        continue;

                    // Gets the module's list from this batch, or starts a new one the first time
                    // the module appears.
                    var local = (batchEvents.TryGetValue(moduleName, out var moduleEvents) ? moduleEvents : null) ?? new List<ModuleEvent>();
                    local.Add(moduleEvent);
                    batchEvents[moduleName] = local;
                }
            }

            foreach (var batchItem in batchEvents)
            {
                UpdateModuleLogs(batchItem);
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Handler for empty batches which is best to do nothing. Allow PeriodicBatchingSink
        /// handle this case.
        /// </summary>
        /// <returns>Finished task</returns>
        public Task OnEmptyBatchAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Read-merge-write for one module: load the stored list, union it with the new events,
        /// keep the newest, then overwrite the stored value. Events already stored are dropped from
        /// the new set only as far as ModuleEvent's equality treats them as equal.
        /// </summary>
        void UpdateModuleLogs(KeyValuePair<string, List<ModuleEvent>> newModuleLogs)
        {
            if (string.IsNullOrWhiteSpace(newModuleLogs.Key) || newModuleLogs.Value == null)
                return;

            var nvsLogsKey = $"{newModuleLogs.Key}Events";
            var moduleLogs = _vault.GetEventsFromNVS(nvsLogsKey, _nvsNamespace) ?? new List<ModuleEvent>();
            var mergedValues = new HashSet<ModuleEvent>(moduleLogs);
            foreach (var log in newModuleLogs.Value)
            {
                mergedValues.Add(log);
            }

            // Newest first, then capped. For example, with a cap of 100, 95 stored events plus 10
            // new ones give 105 merged, and the 5 oldest are discarded.
            moduleLogs = mergedValues.OrderByDescending(ev => ev?.Timestamp).Take(_numberOfEventsToKeep).ToList();
            _vault.SetValueToNVS(nvsLogsKey, JsonConvert.SerializeObject(moduleLogs, Formatting.Indented), _nvsNamespace);
        }

        private bool TryGetModuleEvent(LogEvent logEvent, out string moduleName, out ModuleEvent @event)
        {
            moduleName = default;
            @event = default;

            // Events below Information, and events without a ModuleKey property, are not stored.
            if (logEvent == null || logEvent.Level < LogEventLevel.Information ||
                logEvent.Properties == null || !logEvent.Properties.TryGetValue("ModuleKey", out var moduleNameValue) || moduleNameValue == null)
            {
                return false;
            }

            // A Serilog string property renders with surrounding quotes, so they are trimmed to
            // get the bare module name.
            moduleName = moduleNameValue?.ToString().Trim('"');

            if (string.IsNullOrWhiteSpace(moduleName))
            {
                return false;
            }

            var message = logEvent.RenderLogMessage(_formatProvider);
            if (string.IsNullOrWhiteSpace(message))
            {
                return false;
            }
            // For example, with a limit of 500, a 620-character message keeps only its first 500
            // characters.
            message = message.Length > _maxMessageLength ? message.Substring(0, _maxMessageLength) : message;
            LogEventPropertyValue rulesValue = null;
            var hasRulesValue = logEvent.Properties?.TryGetValue("Rules", out rulesValue) ?? false;
            // A rendered sequence such as ["A","B"] is trimmed to A","B and split on the
            // quote-comma-quote separator into A and B. The parts are then joined below as "A, B".
            // A missing property gives an empty string.
            var rules = hasRulesValue ? (rulesValue?.ToString().Trim('"', '[', ']')?.Split(new[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0]) : new string[0];
            LogEventPropertyValue taskIdValue = null;
            // Quotes are trimmed as for ModuleKey. A missing TaskID gives an empty string.
            var taskId = (logEvent.Properties?.TryGetValue("TaskID", out taskIdValue) ?? false) ? taskIdValue?.ToString().Trim('"') : string.Empty;

            @event = new ModuleEvent(logEvent.Timestamp, logEvent.Level, message, string.Join(", ", rules), taskId);

            return true;
        }
    }

    public static class NamedValueStorageSinkExtensions
    {
        public static Serilog.LoggerConfiguration NamedValueStorageSink(
                  this Serilog.Configuration.LoggerSinkConfiguration loggerConfiguration,
                  MFilesAPI.Vault vault, string nvsNamespace,
                  Config.AppDashboardSink settings,
                  IFormatProvider formatProvider = null)
        {
            settings = (settings ?? new Config.AppDashboardSink());
            NamedValueStorageSink sink;
            // For example, Throughput 50 and CheckFrequency 5 give batches of up to 250 events
            // every 5 seconds and a queue limit of max(2500, 100000) = 100000.
            var periodicBatchingOptions = new Serilog.Sinks.PeriodicBatching.PeriodicBatchingSinkOptions()
            {
                BatchSizeLimit = (settings.Throughput * settings.CheckFrequency),
                Period = TimeSpan.FromSeconds(settings.CheckFrequency),
                EagerlyEmitFirstEvent = true,
                QueueLimit = Math.Max(settings.Throughput * settings.CheckFrequency * 10, 100000),
            };

            // With no sink configuration nothing is registered, and null is returned instead of a
            // LoggerConfiguration.
            if (loggerConfiguration == null)
            {
                return null;
            }
            sink = new NamedValueStorageSink(vault, formatProvider, nvsNamespace, settings.MaxNoOfEventsToKeep, settings.MaxMessageLength);
            // The wrapper sink is registered with an Information minimum level, which matches the
            // level filter in TryGetModuleEvent.
            return loggerConfiguration.Sink(new PeriodicBatchingSink(sink, periodicBatchingOptions), Serilog.Events.LogEventLevel.Information);
        }

        public static List<ModuleEvent> GetEventsFromNVS(this Vault vault, string rule, string nvsNamespace)
        {
            // A missing or blank stored value gives an empty list, so the first write for a module
            // starts from nothing.
            var storedValue = NamedValueStorageOperations.GetValueFromNVS(vault, rule, nvsNamespace) ?? string.Empty;

            if (string.IsNullOrWhiteSpace(storedValue))
                return new List<ModuleEvent>();

            var returnValue = JsonConvert.DeserializeObject<List<ModuleEvent>>(storedValue);
            return returnValue ?? new List<ModuleEvent>();
        }

        public static string RenderLogMessage(this LogEvent logEvent, IFormatProvider formatProvider = null)
        {
            var message = logEvent?.RenderMessage(formatProvider);
            if (logEvent?.Exception != null)
            {
                // Exception messages are appended after a space, so stored events keep the error
                // text and not only the template output.
                message = $"{message} {logEvent.Exception.GetAllExceptionMessagesTrimmed()}";
            }

            return message;
        }
    }
}
