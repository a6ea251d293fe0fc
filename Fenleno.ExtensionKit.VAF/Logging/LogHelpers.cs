/*
 * Assembles Serilog logger configurations as chainable extension methods, each adding one sink or
 * enrichment and handing back the same configuration for the next call. A caller starts from a
 * LoggerConfiguration, chains the Try methods it needs, then creates the logger. The methods keep
 * no state of their own. Setup problems are reported to the Windows event log under the caller's
 * source name, and the chain carries on. TryWriteToFiles calls the private WriteToFile once for
 * each of three level folders.
 */
namespace Fenleno.ExtensionKit.VAF.Logging
{
    using global::MFiles.VAF.Common;
    using MFilesAPI;
    using Serilog;
    using Serilog.Events;
    using Serilog.Sinks.EventLog;
    using System;
    using System.Diagnostics;
    using Fenleno.ExtensionKit.VAF.Config.Logging;
    using FileLogSink = Fenleno.ExtensionKit.Common.Config.Logging.FileLogSink;
    using RetentionPolicy = Fenleno.ExtensionKit.Common.Config.Logging.RetentionPolicy;
    using File = System.IO.File;
    using Path = System.IO.Path;

    /// <summary>
    /// Each setup step returns the configuration unchanged when it is skipped or fails, so one
    /// faulty sink never stops the logger from being built.
    /// </summary>
    public static class LogHelpers
    {
        /// <summary>
        /// Adds a Seq sink only when the configuration and settings are present, settings are
        /// enabled, and the license is non-null, valid and in one of two accepted status values.
        /// Only the status check and the catch write a warning; every other skip returns silently.
        /// </summary>
        public static LoggerConfiguration TryWriteToSeq(
            this LoggerConfiguration config, string eventLogSource,
            DashboardSink settings, Vault vault, License license)
        {
            try
            {
                if (config == null)
                {
                    return config;
                }
                else if (settings == null)
                {
                    return config;
                }
                else if (!settings.Enabled)
                {
                    return config;
                }
                else if (license == null || !license.IsValid)
                {
                    return config;
                }
                else if (license.LicenseStatus != (MFApplicationLicenseStatus)4
                    && license.LicenseStatus != (MFApplicationLicenseStatus)7)
                {
                    SysUtils.ReportToEventLog(eventLogSource, "Seq dashboard logging could not be configured because valid license is not installed.", EventLogEntryType.Warning);
                    return config;
                }

                // The license GUID must parse, because it becomes the buffer file name. The throw
                // is caught below and reported as a warning.
                var key = license?.Guid;
                // For example, a key of "abc" fails TryParse, throws, and ends in the catch, so
                // the chain continues without Seq.
                if (string.IsNullOrWhiteSpace(key) || !Guid.TryParse(key, out var _))
                {
                    throw new Exception($"String '{key}' is not a valid GUID.");
                }

                // Format "N" writes 32 lowercase hex digits with no hyphens or braces, so every
                // accepted spelling of the same GUID maps to the same buffer file name.
                return config
                  .WriteTo
                  .Seq(settings.GetUrl(vault), bufferBaseFilename: Guid.Parse(key).ToString("N"));
            }
            catch (Exception ex)
            {
                // The catch also covers failures inside GetUrl and the Seq sink setup, not only
                // the GUID check.
                SysUtils.ReportWarningToEventLog(eventLogSource, "Error configuring logging to Seq dashboard.", ex);
                return config;
            }
        }

        /// <summary>
        /// This sink has no enabled flag, so any non-null vault turns it on. The null second
        /// argument is passed through as it stands.
        /// </summary>
        public static LoggerConfiguration TryWriteToNamedValueStorage(
            this LoggerConfiguration config, string eventLogSource, Vault vault)
        {
            try
            {
                if (config == null)
                {
                    return config;
                }
                else if (vault == null)
                {
                    return config;
                }

                // Up to 100 events are kept here, against a default of 10 in the extension method.
                return config
                  .WriteTo
                  .NamedValueStorageSink(vault, null, 100);
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(eventLogSource, "Error configuring logging to Named value storage.", ex);
                return config;
            }
        }

        /// <summary>
        /// A null settings object is replaced by a default instance, so a missing section is
        /// decided by that instance's flags and never throws here.
        /// </summary>
        public static LoggerConfiguration TryWriteToFiles(
            this LoggerConfiguration config, string eventLogSource, FileLogSink settings)
        {
            // File logging needs both the Enabled flag and a non-blank folder; otherwise nothing
            // is written to disk.
            settings = settings ?? new FileLogSink();

            if (config == null || !settings.Enabled || string.IsNullOrWhiteSpace(settings.Folder))
            {
                return config;
            }

            var retention = settings.RetentionPolicy ?? new RetentionPolicy();

            // Retention values map by level: Debug to the verbose folder, Information to info,
            // Error to warning. A value below 1, such as 0, becomes null, which the Serilog file
            // sink reads as no limit; 7 keeps the seven newest daily files.
            try
            {
                // Three sinks share one folder. The verbose folder gets every level, the info
                // folder Information and above, and the warning folder Warning and above with the
                // exception text.
                return config
                  .WriteToFile(eventLogSource,
                    Path.Combine(settings.Folder, "verbose"), "log.txt",
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [{ModuleName}] [{Rule}] {Message:lj}{NewLine}",
                    LogEventLevel.Verbose, retention.Debug >= 1 ? retention.Debug : default(int?))
                  .WriteToFile(eventLogSource,
                    Path.Combine(settings.Folder, "info"), "log.txt",
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [{ModuleName}] [{Rule}] {Message:lj}{NewLine}",
                    LogEventLevel.Information, retention.Information >= 1 ? retention.Information : default(int?))
                  .WriteToFile(eventLogSource,
                    Path.Combine(settings.Folder, "warning"), "log.txt",
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} [{ModuleName}] [{Rule}] {Message:lj}{NewLine}{Exception}",
                    LogEventLevel.Warning, retention.Error >= 1 ? retention.Error : default(int?));
            }
            catch (Exception ex)
            {
                // LoggerConfiguration is changed in place, so if the second or third folder fails,
                // sinks already added for earlier folders stay attached to the returned
                // configuration.
                SysUtils.ReportWarningToEventLog(eventLogSource, $"Error configuring application logging to folder {settings.Folder}. Try configuring logging in another location and restarting the application.", ex);
                return config;
            }
        }

        /// <summary>
        /// With manageEventSource set to false the sink does not register the source, so it must
        /// already exist. Event IDs come from an EventIdProvider built from rootEventId, and only
        /// Information and above are written unless the caller lowers the level.
        /// </summary>
        public static LoggerConfiguration TryWriteToEventLog(
            this LoggerConfiguration c, string source, ushort rootEventId,
            EventLogSink settings,
            string outputTemplate = "{Vault}{NewLine}{ModuleName}{NewLine}{Rule}{NewLine}{Message}{NewLine}{Exception}",
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Information)
        {
            settings = settings ?? new EventLogSink();

            // A blank source skips the sink entirely, and nothing is reported in that case.
            if (c == null || string.IsNullOrWhiteSpace(source) || !settings.Enabled)
            {
                return c;
            }

            try
            {
                return c
                  .WriteTo
                  .EventLog(
                    source,
                    manageEventSource: false,
                    outputTemplate: outputTemplate,
                    eventIdProvider: new EventIdProvider(rootEventId),
                    restrictedToMinimumLevel: restrictedToMinimumLevel);
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(source, "Error configuring application event log. Application will not write messages into Windows event Log.", ex);
                return c;
            }
        }

        /// <summary>
        /// The server argument is stored under the SerialNumber property, and vaultGuid under
        /// Vault, the name the file and event log templates read.
        /// </summary>
        public static LoggerConfiguration TryEnrich(
            this LoggerConfiguration c, string source, string vaultGuid, string server)
        {
            try
            {
                // FromLogContext lets properties pushed onto the log context, such as Rule and
                // ModuleName in the templates, reach every sink.
                return c?
                  .Enrich?
                  .FromLogContext()?
                  .Enrich?.WithProperty("Vault", vaultGuid)?
                  .Enrich?.WithProperty("SerialNumber", server);
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(source, "Error enriching application logs with vault guid.", ex);
                return c;
            }
        }

        /// <summary>
        /// Has no catch of its own; it skips silently on a blank folder or file name and relies on
        /// the caller to trap I/O errors.
        /// </summary>
        private static LoggerConfiguration WriteToFile(
            this LoggerConfiguration c, string source, string folder, string file,
            string outputTemplate, LogEventLevel restrictedToMinimumLevel, int? retentionDays = null)
        {
            if (c == null || string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(file))
            {
                return c;
            }

            // CreateDirectory does nothing if the folder already exists. Its exceptions reach the
            // try block in TryWriteToFiles.
            System.IO.Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, file);

            // Each file is capped at 1073741824 bytes (1024 × 1024 × 1024, one GiB) and rolls
            // daily. Without rollOnFileSizeLimit, the sink stops writing once a file reaches the
            // cap and resumes when the next day's file starts.
            return c
              .WriteTo
              .File(path,
                restrictedToMinimumLevel: restrictedToMinimumLevel,
                outputTemplate: outputTemplate,
                fileSizeLimitBytes: 1073741824,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: retentionDays);
        }
    }
}
