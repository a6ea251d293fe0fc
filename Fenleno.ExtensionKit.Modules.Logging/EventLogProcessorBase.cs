/*
 * Forwards entries from the Windows Application event log to a Serilog logger. The constructor
 * subscribes to new entries, and each one passes through OnEntryWritten to ProcessEvent.
 * ProcessEvent drops an entry if it is null, if forwarding is disabled, or if its lowercased
 * source is not in the monitored set. Otherwise it logs the message at a level chosen from the
 * entry type, with Source pushed onto the LogContext. Derived classes supply Logger and set
 * Enabled; StartMonitoringSource, StopMonitoringSource and ClearMonitorList keep the set in
 * lowercase, so matching ignores case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Serilog;
using Serilog.Context;
using Serilog.Core;

namespace Fenleno.ExtensionKit.Modules.Logging
{
    /// <summary>
    /// Base eventlog processor.
    /// </summary>
    public abstract class EventLogProcessorBase
    {
        /// <summary>
        /// Overrideable logger.
        /// </summary>
        protected abstract Logger Logger { get; set; }

        /// <summary>
        /// Whether logging is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Holds lowercased source names only, which ProcessEvent compares against the lowercased
        /// entry source.
        /// </summary>
        private readonly HashSet<string> _monitoredSources = new HashSet<string>();

        /// <inheritdoc />
        protected EventLogProcessorBase()
        {
            // Only the Application log is watched, so sources that write to other logs are never
            // seen, even if monitored.
            var log = new EventLog("Application");
            log.EntryWritten += OnEntryWritten;
            // EntryWritten fires only once EnableRaisingEvents is true.
            log.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Gets monitored sources.
        /// </summary>
        public HashSet<string> MonitoredSources => _monitoredSources;

        /// <summary>
        /// Processes event log entries.
        /// </summary>
        public void OnEntryWritten(object source, EntryWrittenEventArgs e)
        {
            // Null event args produce a null entry, which ProcessEvent ignores.
            ProcessEvent(e?.Entry);
        }

        private void ProcessEvent(EventLogEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            // For example, an entry from "M-Files" becomes "m-files" and matches the name stored
            // by StartMonitoringSource("M-Files").
            if (MonitoredSources == null || !MonitoredSources.Contains(entry.Source.ToLower()))
            {
                return;
            }

            // enrich source
            using (LogContext.PushProperty("Source", entry.Source))
            {
                switch (entry.EntryType)
                {
                    case EventLogEntryType.Error:
                        // The entry text is passed as the Serilog message template, so braces
                        // inside it are parsed as placeholders.
                        Logger?.Error(entry.Message);
                        break;
                    case EventLogEntryType.Warning:
                        Logger?.Warning(entry.Message);
                        break;
                    case EventLogEntryType.Information:
                    case EventLogEntryType.SuccessAudit:
                        Logger?.Information(entry.Message);
                        break;
                    // Failure audits are logged as warnings and success audits as information;
                    // entry types not listed here are not logged.
                    case EventLogEntryType.FailureAudit:
                        Logger?.Warning(entry.Message);
                        break;
                }
            }
        }

        /// <summary>
        /// Start monitoring a source.
        /// </summary>
        public bool StartMonitoringSource(string source)
        {
            source = source?.ToLower();

            // Null, empty and the literal "extension kit" are refused with false; because the
            // check runs after lowercasing, every casing of that literal is refused.
            if (string.IsNullOrEmpty(source) || source == "extension kit")
            {
                return false;
            }

            if (MonitoredSources == null)
            {
                return false;
            }

            // HashSet ignores duplicates, so adding an existing source still returns true.
            MonitoredSources.Add(source);

            return true;
        }

        /// <summary>
        /// Stop monitoring a source.
        /// </summary>
        public bool StopMonitoringSource(string source)
        {
            source = source?.ToLower();
            
            // Returns true only when the lowercased name was present; a null name is never stored,
            // so it returns false.
            return MonitoredSources?.Remove(source) == true;
        }

        /// <summary>
        /// Removes all entries in the monitor list.
        /// </summary>
        public void ClearMonitorList()
        {
            // Enabled is left unchanged, so entries are still received but none match until
            // sources are added again.
            MonitoredSources?.Clear();
        }
    }
}
