/*
 * Sets up forwarding of event log entries to an external dashboard sink when the vault's settings
 * allow it. The constructor runs checks in order: the sink and at least one event log option are
 * enabled, the license is present and valid, its GUID parses, and at least one source results. Any
 * failed check logs a verbose message and returns, leaving EventLogListener null. Otherwise it
 * builds, validates and starts the listener, and Dispose later stops and disposes it.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.Logging.Config;

namespace Fenleno.ExtensionKit.Modules.Logging.EventLogForwarding
{
    public sealed class EventLogProcessor : IDisposable
    {
		public readonly EventLogListener EventLogListener;

        public EventLogProcessor(MFilesAPI.Vault vault, License license, Fenleno.ExtensionKit.Modules.Logging.Config.EventLogForwarding settings, ExternalDashboardSink seqSettings)
        {
			// Null settings are replaced with new instances so the flag checks below need no null
			// handling.
			seqSettings = seqSettings ?? new ExternalDashboardSink();
			settings = settings ?? new Fenleno.ExtensionKit.Modules.Logging.Config.EventLogForwarding();
			var enableMFilesLogs = settings.MFilesEventLogs || settings.AdditionalEventLogs;

            if (!seqSettings.Enabled || !enableMFilesLogs)
            {
                Serilog.Log.Verbose("Event log message forwarding is not enabled.");
                return;
            }

			if (license == null || !license.IsValid)
			{
				Serilog.Log.Verbose("Event log message forwarding is disabled because license is invalid.");
				return;
			}

			var seqPassword = license.Guid;

			if (string.IsNullOrWhiteSpace(seqPassword) || !Guid.TryParse(seqPassword, out var seqPasswordGuid))
			{
				Serilog.Log.Verbose("Event log message forwarding is disabled because license GUID is invalid.");
				return;
			}

			var eventLogSourcesToForward = GetEventLogSources(settings) ?? new HashSet<string>();

            // This can be empty even with AdditionalEventLogs set, if MFilesEventLogs is false and
            // the additional source set is null or empty.
            if (!eventLogSourcesToForward.Any())
            {
                Serilog.Log.Verbose("Event log message forwarding is disabled because no sources are defined.");
                return;
            }

            EventLogListener = new EventLogListener(seqSettings.GetUrl(vault), seqPasswordGuid.ToString("N"), "Application", ".")
            {
                Sources = eventLogSourcesToForward.ToList(),
            };

			EventLogListener.Validate();
			EventLogListener.Start();
		}

		/// <summary>
		/// The HashSet drops duplicate names, so "M-Files" listed again among the additional
		/// sources is forwarded once.
		/// </summary>
		private static HashSet<string> GetEventLogSources(Fenleno.ExtensionKit.Modules.Logging.Config.EventLogForwarding settings)
		{
			var sources = new HashSet<string>();

			if (settings.MFilesEventLogs)
			{
				sources.Add("M-Files");
			}

			if (settings.AdditionalEventLogs)
			{
				var additionalSources = settings.AdditionalEventLogSources ?? new HashSet<string>();

				foreach (var additionalSource in additionalSources)
				{
					sources.Add(additionalSource);
				}
			}

			return sources;
		}

		public void Dispose()
        {
            // The null-conditional calls let Dispose run safely after the constructor returned
            // early without creating a listener.
            EventLogListener?.Stop();
            EventLogListener?.Dispose();
        }
    }
}
