/*
 * Builds the process-wide Serilog logger for the module and keeps its minimum level in step with
 * configuration. The constructor first applies the configured level to a shared
 * LoggingLevelSwitch, then fills in missing destination sections and builds the logger from them,
 * and only then creates the EventLogProcessor from the completed settings. If building the logger
 * throws, the module falls back to an event-log-only logger. Later configuration updates change
 * only the switch, so the existing logger adapts without being rebuilt.
 */
using System;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Serilog.Sinks.EventLog;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.Logging.Config;
using Fenleno.ExtensionKit.Modules.Logging.EventLogForwarding;

namespace Fenleno.ExtensionKit.Modules.Logging
{
    public class LoggingModule : BaseModule<Config.Configuration, AdvancedModuleSettings>
    {
        private readonly string _eventLogSource;
        /// <summary>
        /// Created lazily by MinimumLevelSwitch; the logger built in TryConfigureLogging is bound
        /// to this instance, so setting its MinimumLevel later retunes logging.
        /// </summary>
        private LoggingLevelSwitch _minimumLevelSwitch;

        public string EventSource => _eventLogSource;

        public override ushort EventId => 8150;

        public override string Key => "Logging";

        public override string Name => "Logging";

        public override string Description => "Logging module";

        /// <summary>
        /// On first access the switch starts at Information, which stays in effect until a
        /// configured level is applied.
        /// </summary>
        public Serilog.Core.LoggingLevelSwitch MinimumLevelSwitch => _minimumLevelSwitch ??= new Serilog.Core.LoggingLevelSwitch(LogEventLevel.Information)
        {
            MinimumLevel = LogEventLevel.Information
        };

        private readonly EventLogProcessor _eventLogProcessor;
        public EventLogProcessor EventLogProcessor => _eventLogProcessor;

        public LoggingModule(string eventLogSource,
            ushort eventLogId,
            MFiles.VAF.IApplicationLicense license,
            Config.Configuration config,
            EnvironmentsConfiguration env,
            string vaultApplicationClassName,
            MFilesAPI.Vault permanentVault,
            MFiles.VAF.AppTasks.TaskManager taskManager
            ) : base(license: license,
                config: config,
                env: env,
                vaultApplicationClassName: vaultApplicationClassName,
                permanentVault: permanentVault,
                taskManager: taskManager)
        {
            _eventLogSource = eventLogSource;

            // With null as the old configuration, any configured level differs from it and is
            // applied before the logger is built.
            OnMinimumLevelSwitchUpdated(null, config);

            TryConfigureLogging(permanentVault, eventLogSource: eventLogSource, eventLogId: eventLogId);

            // Runs after TryConfigureLogging, so ExternalDashboard has already been replaced with
            // defaults if it was missing.
            _eventLogProcessor = new EventLogProcessor(vault: permanentVault
                , license: license?.Content<Common.License>()
                , eventLogForwarding: Config?.EventLogForwarding
                , seqConfig: Config?.Destinations?.ExternalDashboard);
        }


        public override void OnConfigUpdate(Vault vault, Config.Configuration oldConfig, Config.Configuration newConfig, EnvironmentsConfiguration env)
        {
            // Both properties are attached to every event logged during the update, including by
            // the base handler, and are removed when the scopes end.
            using (LogContext.PushProperty("ModuleKey", Key))
            using (LogContext.PushProperty("ModuleName", Name))
            {
                base.OnConfigUpdate(vault, oldConfig, newConfig, env);
                // Runs after the base update; only a changed level touches the switch.
                OnMinimumLevelSwitchUpdated(oldConfig, newConfig);
            }
        }

        private void OnMinimumLevelSwitchUpdated(Config.Configuration oldConfig, Config.Configuration newConfig)
        {
            // An unchanged level, including both sides being null, leaves the switch as it is.
            if (oldConfig?.MinimumLogLevel == newConfig?.MinimumLogLevel)
                return;

            if (newConfig?.MinimumLogLevel != null)
                if (MinimumLevelSwitch != null)
                    MinimumLevelSwitch.MinimumLevel = newConfig.MinimumLogLevel;
        }

        public override bool Licensed()
        {
            return true;
        }

        private void TryConfigureLogging(Vault vault, string eventLogSource, ushort eventLogId)
        {
            // Missing sections are filled with defaults so every destination call below and the
            // EventLogProcessor receive non-null settings.
            Config ??= new();
            Config.Destinations = Config.Destinations ?? new();
            Config.Destinations.File = Config.Destinations.File ?? new();
            Config.Destinations.EventLog = Config.Destinations.EventLog ?? new();
            Config.Destinations.ExternalDashboard = Config.Destinations.ExternalDashboard ?? new();

            try
            {

               // Read once and shared by the Seq destination and the enrichment that adds the
               // serial number.
               var licenseContent = License?.Content<License>();

               // Each chained call adds a destination or enrichment; all of them are filtered by
               // the shared level switch.
               var logger = new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(MinimumLevelSwitch)
                    .TryWriteToFiles(eventLogSource: eventLogSource, fileSink: Config?.Destinations?.File)?
                    .TryWriteToEventLog(eventLogSource: eventLogSource, eventLogId: eventLogId, eventLogSink: Config?.Destinations?.EventLog)
                    .TryWriteToSeq(eventLogSource, Config?.Destinations?.ExternalDashboard, vault, licenseContent)?
                    .TryWriteToNamedValueStorage(eventLogSource, vault, VaultApplicationClassName, Config?.Destinations?.ApplicationDashboard)?
                    .TryEnrich(eventLogSource, vault?.GetGUID(), licenseContent?.MFilesSerialNumber)?
                    .Enrich?.WithProperty("Source", eventLogSource)?
                    .Enrich?.WithProperty("TaskID", "N/A")?
                    .CreateLogger();
                // Replaces the static logger, so all code writing through Log uses these
                // destinations.
                Log.Logger = logger;
                
            }
            catch (Exception e)
            {
                // The fallback writes only to the event log. EventIdProvider uses an event's
                // numeric EventId property, for example 8151, and otherwise eventLogId.
                Log.Logger = new LoggerConfiguration()
                    .WriteTo.EventLog(source: eventLogSource, messageFormat: "{Message}{NewLine}{Exception}", eventIdProvider:new EventIdProvider(eventLogId))
                    ?.CreateLogger();
                // Written through the fallback logger, so the configuration failure itself reaches
                // the event log.
                Log.Warning(e, "Error configuring application logging.");
            }
        }
    }
}
