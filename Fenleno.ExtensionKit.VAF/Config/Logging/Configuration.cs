/*
 * Holds the logging settings that are serialized by data contract and edited in the VAF
 * configuration editor. Enabled, ConfigurationMode and AdvancedSettings override members of the
 * module base and carry IgnoreDataMember, so they are neither written to nor read from stored
 * configuration. Only the minimum level, the destinations and the event log forwarding settings
 * are persisted, in that order.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Serilog.Events;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.Common.Config.Logging;

namespace Fenleno.ExtensionKit.VAF.Config.Logging
{
    [DataContract]
    public class Configuration : EKModuleConfig<AdvancedModuleSettings>
    {
        /// <summary>
        /// Not a data member, so stored configuration cannot switch this module off through
        /// Enabled; the initializer keeps it true.
        /// </summary>
        [IgnoreDataMember]
        public override bool Enabled { get; set; } = true;

        [IgnoreDataMember]
        public override ConfigurationMode ConfigurationMode { get; set; }

        /// <summary>
        /// The initializer and the editor default agree on Information, so a new configuration and
        /// an untouched editor field mean the same level.
        /// </summary>
        [DataMember(Order = 10, Name = "MinimumLogLevel")]
        [JsonConfEditor(Label = "Minimum log level", DefaultValue = LogEventLevel.Information, HelpText = "Minimum log event level for sending events to file and event log.")]
        public LogEventLevel MinimumLogLevel { get; set; } = LogEventLevel.Information;

        /// <summary>
        /// Both object members are initialized, so code reading them does not meet null on a
        /// freshly constructed configuration.
        /// </summary>
        [DataMember(Order = 11, Name = "Destinations")]
        [JsonConfEditor(Label = "Logging destinations", HelpText = "Logging destinations. Application restart is required for changes to this setting to take effect.")]
        public LogDestinationsConfig Destinations { get; set; } = new LogDestinationsConfig();

        [DataMember(Order = 12, Name = "EventLogForwarding")]
        [JsonConfEditor(Label = "Event log forwarding", HelpText = "Include logs from event log sources in application logs. Application restart is required for changes to this setting to take effect.")]
        public EventLogForwarding EventLogForwarding { get; set; } = new EventLogForwarding();

        [IgnoreDataMember]
        public override AdvancedModuleSettings AdvancedSettings { get; set; } = new AdvancedModuleSettings();
    }
}
