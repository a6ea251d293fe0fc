/*
 * Builds the process-wide Serilog logger from the logging configuration and keeps its minimum
 * level in step with later configuration updates. The constructor first applies the configured
 * level to a shared level switch, then builds the logger, then creates the event log processor
 * from the same configuration. Configuration updates move the switch rather than rebuilding the
 * logger.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using System;
using System.Diagnostics;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Logging;

namespace Fenleno.ExtensionKit.VAF.Logging
{
	public class LoggingModule : Common.Modules.BaseModule<Config.Logging.Configuration, AdvancedModuleSettings>
	{
		private readonly string eventSource;
		private LoggingLevelSwitch minimumLevel;
		private readonly EventLogProcessor eventLogProcessor;

		public string EventSource => eventSource;

		public override ushort EventId => 8150;

		public override string Key => "Logging";

		public override string Name => "Logging";

		public override string Description => "Logging module";

		/// <summary>
		/// Created on first use at Information. The logger is built with ControlledBy on this same
		/// instance, so setting MinimumLevel here changes filtering on the live logger.
		/// </summary>
		public LoggingLevelSwitch MinimumLevelSwitch => minimumLevel ?? (minimumLevel = new LoggingLevelSwitch
		{
			MinimumLevel = Serilog.Events.LogEventLevel.Information
		});

		public EventLogProcessor EventLogProcessor => eventLogProcessor;

		public LoggingModule(Vault vault, string eventLogSource, ushort eventLogId, MFiles.VAF.IApplicationLicense license, Config.Configuration appConfig) : base(license, appConfig)
		{
			eventSource = eventLogSource;
			// Runs before the logger is built, so the configured level is in force from the first
			// event. Passing null as the old configuration makes any non-null configured level
			// count as a change.
			OnMinimumLevelSwitchUpdated(null, GetConfigFromAppConfig(appConfig));
			TryConfigureLogging(vault, eventLogSource, eventLogId);
			// Runs after TryConfigureLogging has filled in missing destination settings, so the
			// file and dashboard settings passed here have already been defaulted.
			eventLogProcessor = new EventLogProcessor(vault, license?.Content<License>(), eventLogSource, Config?.EventLogForwarding, Config?.Destinations?.Dashboard, Config?.Destinations?.File);
		}

		public override Config.Logging.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
		{
			return appConfig?.Logging;
		}

		public override void OnConfigUpdate(Vault vault, Config.Logging.Configuration oldConfig, Config.Logging.Configuration newConfig)
		{
			base.OnConfigUpdate(vault, oldConfig, newConfig);
			OnMinimumLevelSwitchUpdated(oldConfig, newConfig);
		}

		private void OnMinimumLevelSwitchUpdated(Config.Logging.Configuration oldConfig, Config.Logging.Configuration newConfig)
		{
			// The switch is set only when the level differs and the new one is not null. For
			// example, Warning to Debug applies Debug, while a new null leaves the current level
			// in place.
			if (oldConfig?.MinimumLogLevel != newConfig?.MinimumLogLevel && newConfig?.MinimumLogLevel != null && MinimumLevelSwitch != null)
				MinimumLevelSwitch.MinimumLevel = newConfig.MinimumLogLevel;
		}

		public override bool Licensed()
		{
			return true;
		}

		private void TryConfigureLogging(Vault vault, string eventLogSource, ushort eventLogId)
		{
			// Missing configuration parts are replaced with new default objects and stored back on
			// Config, so each destination below receives a settings object.
			Config = Config ?? new Config.Logging.Configuration();
			Config.Destinations = Config.Destinations ?? new LogDestinationsConfig();
			Config.Destinations.File = Config.Destinations.File ?? new FileLogSink();
			Config.Destinations.EventLog = Config.Destinations.EventLog ?? new EventLogSink();
			Config.Destinations.Dashboard = Config.Destinations.Dashboard ?? new DashboardSink();
			try
			{
				License license = License?.Content<License>();
				// Replaces the static Log.Logger. If any step throws, the catch block reports the
				// error to the event log and the previous logger stays in place.
				Log.Logger = new LoggerConfiguration()
					.MinimumLevel?.ControlledBy(MinimumLevelSwitch)?
					.TryWriteToFiles(eventLogSource, Config?.Destinations?.File)?
					.TryWriteToEventLog(eventLogSource, eventLogId, Config?.Destinations?.EventLog, "{Vault}{NewLine}{ModuleName}{NewLine}{Rule}{NewLine}{Message}{NewLine}{Exception}", Serilog.Events.LogEventLevel.Information)?
					.TryWriteToSeq(eventLogSource, Config?.Destinations?.Dashboard, vault, license)?
					.TryWriteToNamedValueStorage(eventLogSource, vault)?
					.TryEnrich(eventLogSource, vault?.GetGUID(), license?.MFilesSerialNumber)?
					.Enrich?.WithProperty("Source", eventLogSource)?
					.CreateLogger();
			}
			catch (Exception ex)
			{
				SysUtils.ReportErrorToEventLog(eventLogSource, $"{vault?.GetGUID()} \nError configuring application logging.", ex);
			}
		}
	}
}
