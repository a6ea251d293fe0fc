/*
 * Builds the concrete event log forwarder from configuration. Null settings objects are replaced
 * with defaults, and forwarding is enabled when either M-Files or additional event logs are
 * selected. The constructor registers the matching sources with the base class, then builds a
 * Serilog logger that writes to named value storage and the dashboard sink, tagged with the vault
 * GUID, serial number and module properties. The base constructor has already subscribed to the
 * Application log, but Enabled stays false until it is set here, so entries arriving earlier are
 * dropped.
 */
using System.Collections.Generic;
using System.Diagnostics;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.EventLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.Logging.Config;
using Vault = MFilesAPI.Vault;

namespace Fenleno.ExtensionKit.Modules.Logging
{
    /// <summary>
    /// Windows EventLog processor.
    /// </summary>
    public class EventLogProcessor : EventLogProcessorBase
    {
        /// <summary>
        /// Gets or sets the internal logger.
        /// </summary>
        protected sealed override Logger Logger { get; set; }

        /// <summary>
        /// Initialize windows eventlog to listen.
        /// </summary>
        public EventLogProcessor(Vault vault,
                                 License license,
                                 string eventLogSource,
                                 EventLogForwarding settings,
                                 DashboardSink seqSettings,
                                 FileLogSink fileSettings,
                                 string nvsNamespace)
        {
            // Defaults ensure the member reads below and in the logger setup never see a null
            // settings object.
            seqSettings = seqSettings ?? new DashboardSink();
            fileSettings = fileSettings ?? new FileLogSink();
            settings = settings ?? new EventLogForwarding();

            Enabled = settings.MFilesEventLogs || settings.AdditionalEventLogs;

            if (settings.MFilesEventLogs)
            {
                // The base lowercases source names, so this is stored as "m-files" and matches
                // entries from that source in any casing.
                StartMonitoringSource("M-Files");
            }

            if (settings.AdditionalEventLogs)
            {
                var sources = settings.AdditionalEventLogSources ?? new HashSet<string>();
                foreach (var source in sources)
                {
                    // Names the base refuses, such as empty ones, are skipped silently because the
                    // return value is ignored.
                    StartMonitoringSource(source);
                }
            }

            // With Information as the minimum level, Verbose and Debug events are discarded;
            // forwarded entries are logged only at Information, Warning or Error.
            Logger = new LoggerConfiguration()
                     .MinimumLevel?.Information()
                     ?.TryWriteToNamedValueStorage(eventLogSource, vault, nvsNamespace)
                     ?.TryWriteToSeq(eventLogSource, seqSettings, vault, license)
                     ?.TryEnrich(eventLogSource, vault?.GetGUID(), license?.MFilesSerialNumber)
                     ?.Enrich?.WithProperty("ModuleKey", "Logging")
                     ?.Enrich?.WithProperty("ModuleName", "Logging")
                     ?.CreateLogger();
        }
    }
}
