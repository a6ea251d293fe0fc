/*
 * Sets up forwarding of Windows event log entries. The forwarding settings decide which sources
 * the base class starts monitoring. The Serilog logger is then built to write to named value
 * storage and Seq, with the vault GUID and license serial attached. Null settings objects are
 * replaced with new default instances before anything reads them.
 */
namespace Fenleno.ExtensionKit.VAF.Logging
{
    using MFilesAPI;
    using Serilog;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Fenleno.ExtensionKit.VAF.Config.Logging;
    using FileLogSink = Fenleno.ExtensionKit.Common.Config.Logging.FileLogSink;

    public class EventLogProcessor
        : EventLogProcessorBase
    {                           // we use properties of a base class to keep types consistent with MFWA logging setup
        protected sealed override Serilog.Core.Logger Logger { get; set; }

        public EventLogProcessor(Vault vault, License license, string eventLogSource,
            EventLogForwarding settings, DashboardSink seqSettings, FileLogSink fileSettings)
        {
            seqSettings = seqSettings ?? new DashboardSink();
            fileSettings = fileSettings ?? new FileLogSink();
            settings = settings ?? new EventLogForwarding();

            // Forwarding is enabled if either option is on. With both off, no source is monitored,
            // but the logger below is still built.
            this.Enabled = settings.MFilesEventLogs || settings.AdditionalEventLogs;

            if (settings.MFilesEventLogs)
            {
                this.StartMonitoringSource("M-Files");
            }

            if (settings.AdditionalEventLogs)
            {
                // A null source list counts as empty, so turning on AdditionalEventLogs without
                // naming any sources adds no extra monitoring.
                var logSources = settings.AdditionalEventLogSources ?? new HashSet<string>();

                foreach (var logSource in logSources)
                {
                    this.StartMonitoringSource(logSource);
                }
            }

            // Information is the lowest level kept, so Debug and Verbose events are dropped. A
            // null vault or license passes null for the GUID or serial. The two fixed properties
            // tag every entry as coming from the Logging module.
            this.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .TryWriteToNamedValueStorage(eventLogSource, vault)
                .TryWriteToSeq(eventLogSource, seqSettings, vault, license)
                .TryEnrich(eventLogSource,
                    vault?.GetGUID(),
                    license?.MFilesSerialNumber)
                .Enrich.WithProperty("ModuleKey", "Logging")
                .Enrich.WithProperty("ModuleName", "Logging")
                .CreateLogger();
        }
    }
}
