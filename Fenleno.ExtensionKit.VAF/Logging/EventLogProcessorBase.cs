/*
 * Forwards Windows Application event log entries into a Serilog logger that a subclass supplies.
 * The constructor subscribes to EntryWritten. ProcessEvent then drops an entry unless Enabled is
 * true and its lowercased source is in the monitored set. Kept entries are logged at a level
 * matched to their entry type, with the source pushed as a property.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Config.Logging;

namespace Fenleno.ExtensionKit.VAF.Logging
{
	public abstract class EventLogProcessorBase
	{
		private readonly HashSet<string> monitoredSources = new HashSet<string>();

		protected EventLogProcessorBase()
		{
			EventLog log = new EventLog("Application");
			log.EntryWritten += OnEntryWritten;
			log.EnableRaisingEvents = true;
		}

		public HashSet<string> MonitoredSources => monitoredSources;

		public void OnEntryWritten(object source, EntryWrittenEventArgs e)
		{
			ProcessEvent(e?.Entry);
		}


		private void ProcessEvent(EventLogEntry entry)
		{
			if (entry is null)
				return;
			if (!Enabled)
				return;
			// Matching ignores case only because both this check and the start and stop methods
			// lowercase the source.
			if (MonitoredSources is null || !MonitoredSources.Contains(entry.Source.ToLower()))
				return;

			using (Serilog.Context.LogContext.PushProperty("Source", entry.Source))
			{
				// FailureAudit maps to Warning and SuccessAudit to Information. Any other entry
				// type is not logged.
				switch (entry.EntryType)
				{
					case EventLogEntryType.Error:
						Logger?.Error(entry.Message);
						break;
					case EventLogEntryType.Warning:
					case EventLogEntryType.FailureAudit:
						Logger?.Warning(entry.Message);
						break;
					case EventLogEntryType.Information:
					case EventLogEntryType.SuccessAudit:
						Logger?.Information(entry.Message);
						break;
				}
			}
		}
		public bool StartMonitoringSource(string source)
		{
			source = source?.ToLower() ?? string.Empty;

			// The source "extension kit", in any casing, is refused with false. A null source
			// becomes an empty string, which can still be added.
			if (source == "extension kit")
				return false;

			return MonitoredSources?.Add(source) ?? false;
		}
		public bool StopMonitoringSource(string source)
		{
			source = source?.ToLower() ?? string.Empty;

			return MonitoredSources?.Remove(source) ?? false;
		}
		public void ClearMonitorList()
		{
			MonitoredSources?.Clear();
		}

		/// <summary>
		/// Starts false, so nothing is forwarded until a caller sets it.
		/// </summary>
		public bool Enabled { get; set; } = false;

		protected abstract Serilog.Core.Logger Logger { get; set; }


	}
}
