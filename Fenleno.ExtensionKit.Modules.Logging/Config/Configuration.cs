/*
 * Holds the logging module's settings as a data contract shown in the VAF JSON configuration
 * editor. Minimum level, destinations and event log forwarding are serialized in the order 10, 11,
 * 12. Enabled, ConfigurationMode and AdvancedSettings override members of EKModuleConfig and are
 * marked IgnoreDataMember, so this class's contract does not write them. Nested objects are
 * created in their field initializers, so a new instance already carries every destination and
 * forwarding setting with its own defaults.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using Serilog.Events;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    public class Configuration : EKModuleConfig<AdvancedModuleSettings>
    {
        /// <summary>
        /// Starts as true, so a new instance reports the module as enabled until something sets it
        /// off.
        /// </summary>
        private bool _enabled = true;
        private ConfigurationMode _configurationMode;
        /// <summary>
        /// Matches the editor's DefaultValue, so a new instance and the editor agree on
        /// Information.
        /// </summary>
        private LogEventLevel _minimumLogLevel = LogEventLevel.Information;
        private LogDestinationsConfig _destinations = new LogDestinationsConfig();
        private EventLogForwarding _eventLogForwarding = new EventLogForwarding();
        private AdvancedModuleSettings _advancedSettings = new AdvancedModuleSettings();

        /// <summary>
        /// Kept out of this contract, so saved JSON for this class carries no Enabled key.
        /// </summary>
        [IgnoreDataMember]
        public override bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        [IgnoreDataMember]
        public override ConfigurationMode ConfigurationMode
        {
            get => _configurationMode;
            set => _configurationMode = value;
        }

        [DataMember(Order = 10, Name = "MinimumLogLevel")]
        [JsonConfEditor(
          Label = "Minimum log level",
          DefaultValue = LogEventLevel.Information,
          HelpText = "Minimum log event level for sending events to file and event log."
        )]
        public LogEventLevel MinimumLogLevel
        {
            get => _minimumLogLevel;
            set => _minimumLogLevel = value;
        }

        [DataMember(Order = 11, Name = "Destinations")]
        [JsonConfEditor(
          Label = "Logging destinations",
          HelpText = "Logging destinations. Application restart is required for changes to this setting to take effect."
        )]
        public LogDestinationsConfig Destinations
        {
            get => _destinations;
            set => _destinations = value;
        }

        [DataMember(Order = 12, Name = "EventLogForwarding")]
        [JsonConfEditor(
          Label = "Event log forwarding",
          HelpText = "Forward logs from event log sources to external dashboard. Application restart is required for changes to this setting to take effect."
        )]
        public EventLogForwarding EventLogForwarding
        {
            get => _eventLogForwarding;
            set => _eventLogForwarding = value;
        }

        /// <summary>
        /// Backed by the eagerly created field above, so reads return an instance rather than null
        /// unless a caller assigns null.
        /// </summary>
        [IgnoreDataMember]
        public override AdvancedModuleSettings AdvancedSettings
        {
            get => _advancedSettings;
            set => _advancedSettings = value;
        }
    }
}
