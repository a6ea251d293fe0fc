using System;
using System.Diagnostics;
using System.IO;
using MFilesAPI;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Serilog;
using Serilog.Events;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.Logging.Config;
using EventLogSink = Fenleno.ExtensionKit.Modules.Logging.Config.EventLogSink;

namespace Fenleno.ExtensionKit.Modules.Logging
{
	/// <summary>
	/// Contains helper methods for the logging.
	/// </summary>
	public static class LogHelpers
	{
		/// <summary>
		/// Tries to write the log messages to the Seq dashboard.
		/// </summary>
		/// <param name="config">The log.</param>
		/// <param name="eventLogSource">The event log source.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="vault">The vault.</param>
		/// <param name="license">The license.</param>
		/// <returns>
		/// Logger configuration with destination attached.
		/// </returns>
		public static LoggerConfiguration TryWriteToSeq(this LoggerConfiguration config, string eventLogSource,
			ExternalDashboardSink settings, Vault vault, License license)
		{
			string sessionId = default;
			try
			{
				if (config == null
					|| settings == null
					|| !settings.Enabled)
				{
					SysUtils.ReportInfoToEventLog("SEQ dashboard logging destination not enabled.");
					return config;
				}

				// A licence is accepted only in the Valid or GracePeriod status. Any other status
				// leaves Seq off without raising an error.
				if (license == null
					|| !license.IsValid
					|| (license.LicenseStatus != MFApplicationLicenseStatus.MFApplicationLicenseStatusValid
					&&        license.LicenseStatus != MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod))
				{
					SysUtils.ReportToEventLog(eventLogSource,
						"SEQ dashboard logging destination could not be configured because valid license is not installed.", EventLogEntryType.Warning);
					return config;
				}

				// A missing or unparsable GUID throws here. The catch below logs a warning and
				// returns config without the Seq sink.
				string guidString = license?.Guid;
				if (string.IsNullOrWhiteSpace(guidString) || !Guid.TryParse(guidString, out Guid guid))
					throw new Exception($"String '{guidString}' is not a valid GUID.");

				string url = settings.GetUrl(vault);
				// The "N" format is 32 hex digits with no hyphens or braces.
				sessionId = guid.ToString("N");
				// The licence GUID, in "N" form, is sent as the Seq API key. The sink takes every
				// level, posts up to 1000 events per batch, queues at most 100000 events and
				// limits each event body to 262144 bytes (256 KiB).
				config = config.WriteTo.Seq(url, LogEventLevel.Verbose, batchPostingLimit: 1000, apiKey: sessionId, eventBodyLimitBytes: 262144, queueSizeLimit: 100000);
				SysUtils.ReportInfoToEventLog($"SEQ dashboard logging destination enabled at {url} for client {sessionId}.");

				return config;
			}
			catch (Exception ex)
			{
				SysUtils.ReportWarningToEventLog(eventLogSource, "Error configuring SEQ dashboard logging destination.", ex);
				return config;
			}
		}

		/// <summary>
		/// Tries to write the log messages into Named Value Storage.
		/// </summary>
		/// <param name="config">The log.</param>
		/// <param name="eventLogSource">The event log source.</param>
		/// <param name="vault">The vault.</param>
		/// <param name="nvsNamespace">The NVS namespace.</param>
		/// <param name="settings">The settings.</param>
		/// <returns>
		/// Logger configuration with destination attached.
		/// </returns>
		public static LoggerConfiguration TryWriteToNamedValueStorage(this LoggerConfiguration config, string eventLogSource, 
			Vault vault, string nvsNamespace, AppDashboardSink settings)
		{
			try
			{
				// Null settings are replaced by defaults, so only the Enabled flag decides whether
				// the sink is added.
				settings ??= new AppDashboardSink();
				if (config == null || vault == null || !settings.Enabled)
				{
					SysUtils.ReportInfoToEventLog("Application dashboard logging destination not enabled.");
					return config;
				}

				var newConfig = config.WriteTo.NamedValueStorageSink(vault, nvsNamespace, settings);
				SysUtils.ReportInfoToEventLog("Application dashboard logging destination enabled.");
				return newConfig;
			}
			catch (Exception ex)
			{
				SysUtils.ReportWarningToEventLog(eventLogSource, "Error configuring application dashboard logging destination.", ex);
				return config;
			}
		}

		/// <summary>
		/// Tries to write the log messages to files.
		/// </summary>
		/// <param name="config">The log.</param>
		/// <param name="eventLogSource">The event log source.</param>
		/// <param name="settings">The settings.</param>
		/// <returns>
		/// Logger configuration with destination attached.
		/// </returns>
		public static LoggerConfiguration TryWriteToFiles(this LoggerConfiguration config, string eventLogSource,
			FileLogSink settings)
		{
			settings ??= new FileLogSink();
			// These checks run outside the try, so a null or blank folder is reported as not
			// enabled rather than as an error. Null settings fall back to defaults.
			if (config == null || !settings.Enabled || string.IsNullOrWhiteSpace(settings.Folder))
			{
				SysUtils.ReportInfoToEventLog("File logging destination not enabled.");
				return config;
			}

            var retentionPolicy = settings.RetentionPolicy ?? new RetentionPolicy();
            try
			{
                // Each sink writes its level and everything above it, so a warning lands in all
                // four folders. A retention value below 1 becomes null, which means no
                // retained-file limit. Only the warning template adds {Exception}. WriteTo changes
                // the same configuration, so if a later folder fails, the sinks already attached
                // stay attached even though the catch returns config.
                var newConfig = config
                    .WriteToFile(eventLogSource, Path.Combine(settings.Folder, "verbose"), "log.txt", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [Task: {TaskID}] [{ModuleName}] {Rules} {Message:lj}{NewLine}",
                        LogEventLevel.Verbose, settings.LogFileSizeLimitMegaBytes, retentionPolicy.Verbose < 1 ? null : retentionPolicy.Verbose)
                    .WriteToFile(eventLogSource, Path.Combine(settings.Folder, "debug"), "log.txt", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [Task: {TaskID}] [{ModuleName}] {Rules} {Message:lj}{NewLine}",
                        LogEventLevel.Debug, settings.LogFileSizeLimitMegaBytes, retentionPolicy.Debug < 1 ? null : retentionPolicy.Debug)
                    .WriteToFile(eventLogSource, Path.Combine(settings.Folder, "info"), "log.txt", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [Task: {TaskID}] [{ModuleName}] {Rules} {Message:lj}{NewLine}",
                        LogEventLevel.Information, settings.LogFileSizeLimitMegaBytes, retentionPolicy.Information < 1 ? null : retentionPolicy.Information)
                    .WriteToFile(eventLogSource, Path.Combine(settings.Folder, "warning"), "log.txt", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [Task: {TaskID}] [{ModuleName}] {Rules} {Message:lj}{NewLine}{Exception}",
                        LogEventLevel.Warning, settings.LogFileSizeLimitMegaBytes, retentionPolicy.Error < 1 ? null : retentionPolicy.Error);
                SysUtils.ReportInfoToEventLog($"File logging destination enabled at {settings.Folder}.");
                return newConfig;
            }
			catch (Exception ex)
			{
                SysUtils.ReportWarningToEventLog(eventLogSource, $"Error configuring file logging destination to {settings.Folder}. Try configuring logging in another location and restarting the application.", ex);
				return config;
			}
		}

		/// <summary>
		/// Writes to file.
		/// </summary>
		/// <param name="c">The configuration.</param>
		/// <param name="source">The source.</param>
		/// <param name="folder">The folder.</param>
		/// <param name="file">The file.</param>
        /// <param name="outputTemplate">The output template.</param>
        /// <param name="restrictedToMinimumLevel">The minimum log level.</param>
		/// <param name="maxSizeMb">The maximum size mb.</param>
		/// <param name="retentionDays">The retention days.</param>
		/// <returns>Returns configuration.</returns>
		private static LoggerConfiguration WriteToFile(this LoggerConfiguration c, string source, string folder, string file, string outputTemplate, LogEventLevel restrictedToMinimumLevel, int maxSizeMb, int? retentionDays = null)
		{
			// A missing folder or file name attaches nothing, and the configuration is returned
			// unchanged.
			if (c == null || string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(file))
				return c;

			// Nothing happens if the folder already exists. A bad path or a missing permission
			// throws here, and the caller's catch handles it.
			Directory.CreateDirectory(folder);
			var targetFile = Path.Combine(folder, file);
            // The megabyte count is multiplied as long, so large limits do not overflow int. For
            // example, 10 MB gives 10 * 1024 * 1024 = 10,485,760 bytes. Files roll daily and also
            // when they reach that size; a null retentionDays keeps every rolled file.
            return c.WriteTo.File(
                             path: targetFile, restrictedToMinimumLevel: restrictedToMinimumLevel, outputTemplate: outputTemplate
                    ,        fileSizeLimitBytes: maxSizeMb * 1024L * 1024L, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true
                    ,        retainedFileCountLimit: retentionDays);
        }

		/// <summary>
		/// Tries to write the log messages to the Windows EventLog.
		/// </summary>
		/// <param name="c">The configuration.</param>
		/// <param name="source">The event source.</param>
		/// <param name="rootEventId">Root event Id</param>
		/// <param name="settings">The settings.</param>
		/// <param name="outputTemplate">The output template.</param>
		/// <param name="restrictedToMinimumLevel">Minimum log level to restrict output to.</param>
		/// <returns>
		/// Logger configuration with destination attached.
		/// </returns>
		public static LoggerConfiguration TryWriteToEventLog(this LoggerConfiguration c, 
			string source, ushort rootEventId, EventLogSink settings,
			string outputTemplate =
				"{Vault}{NewLine}Module: {ModuleName}{NewLine}{Rules}{NewLine}Task: {TaskID}{NewLine}{Message}{NewLine}{Exception}",
			LogEventLevel restrictedToMinimumLevel = LogEventLevel.Information)
		{
			settings ??= new EventLogSink();
			// Without an event source nothing is attached, since the Event Log sink needs one to
			// write entries.
			if (c == null || string.IsNullOrWhiteSpace(source) || !settings.Enabled)
			{
				SysUtils.ReportInfoToEventLog("Event Log logging destination not enabled.");
				return c;
			}

			try
			{
				// EventIdProvider derives event IDs from rootEventId.
				var log = c.WriteTo.EventLog(source, outputTemplate: outputTemplate, restrictedToMinimumLevel: restrictedToMinimumLevel,
					eventIdProvider: new EventIdProvider(rootEventId));
				SysUtils.ReportInfoToEventLog("Event Log logging destination enabled.");
				return log;
			}
			catch (Exception ex)
			{
				SysUtils.ReportWarningToEventLog(source, "Error configuring application Event Log logging destination. Application will not write messages into Windows Event Log.", ex);
				return c;
			}

		}

		/// <summary>
		/// Enriches logger info with vault guid and server name.
		/// </summary>
		/// <param name="c">The configuration.</param>
		/// <param name="source">The event source.</param>
		/// <param name="vaultGuid">The vault guid.</param>
		/// <param name="server">Name of the server.</param>
		/// <returns>
		/// Logger configuration with attached enrichments.
		/// </returns>
		public static LoggerConfiguration TryEnrich(this LoggerConfiguration c, string source, string vaultGuid, string server)
		{
			try
			{
				// FromLogContext lets properties pushed onto the log context appear in messages.
				// The vault GUID fills {Vault} in the templates. A null configuration gives null
				// back.
				return c?.Enrich.FromLogContext()?.Enrich.WithProperty("Vault", vaultGuid)?.Enrich.WithProperty("SerialNumber", server);		
			}
			catch (Exception ex)
			{
				// A failure here leaves c unchanged and only reports a warning. Logging setup
				// never stops the application.
				SysUtils.ReportWarningToEventLog(source, "Error enriching application logs with vault guid.", ex);
				return c;
			}
		}
	}

}
