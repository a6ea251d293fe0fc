/*
 * Groups the four log destinations, which are file, Windows event log, app dashboard and external
 * dashboard, each as its own sink object created in its field initializer. A default instance
 * therefore holds every destination with that sink's defaults; the file and event log sinks start
 * enabled and the external dashboard starts disabled. Each destination carries the same Security
 * rule, and the serialized order runs from 11 to 14.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    public class LogDestinationsConfig
    {
        private FileLogSink _fileSink = new FileLogSink();
        private EventLogSink _eventLogSink = new EventLogSink();
        private AppDashboardSink _appDashboard = new AppDashboardSink();
        private ExternalDashboardSink _externalDashboard = new ExternalDashboardSink();

        /// <summary>
        /// Public accounts may view this setting, but only validated accounts may change it; the
        /// same rule is repeated on every destination here.
        /// </summary>
        [Security( ViewBy = SecurityAttribute.UserLevel.PublicAccount, ChangeBy = SecurityAttribute.UserLevel.ValidatedAccount )]
        [DataMember(Order = 11, Name = "File")]
        [JsonConfEditor( Label = "File", HelpText = "File log settings. Application restart is required for changes to this setting to take effect." )]
        public FileLogSink File { get => _fileSink; set => _fileSink = value; }

        [Security( ViewBy = SecurityAttribute.UserLevel.PublicAccount, ChangeBy = SecurityAttribute.UserLevel.ValidatedAccount )]
        [DataMember(Order = 12, Name = "EventLog")]
        [JsonConfEditor(
            Label = "Event log",
            HelpText = "Event log settings. Application restart is required for changes to this setting to take effect."
        )]
        public EventLogSink EventLog { get => _eventLogSink; set => _eventLogSink = value; }

        [Security(ViewBy = SecurityAttribute.UserLevel.PublicAccount, ChangeBy = SecurityAttribute.UserLevel.ValidatedAccount)]
        [DataMember(Order = 13, Name = "ApplicationDashboard")]
        [JsonConfEditor(
            Label = "App dashboard",
            HelpText = "App dashboard logs settings. Application restart is required for changes to this setting to take effect."
        )]
        public AppDashboardSink ApplicationDashboard { get => _appDashboard; set => _appDashboard = value; }

        /// <summary>
        /// The serialized name contains a space, so saved configuration is matched by exactly
        /// "External dashboard", not by the property name.
        /// </summary>
        [Security(ViewBy = SecurityAttribute.UserLevel.PublicAccount, ChangeBy = SecurityAttribute.UserLevel.ValidatedAccount)]
        [DataMember(Order = 14, Name = "External dashboard")]
        [JsonConfEditor(
            Label = "SEQ external dashboard",
            HelpText = "External logs dashboard settings. Application restart is required for changes to this setting to take effect."
        )]
        public ExternalDashboardSink ExternalDashboard { get => _externalDashboard; set => _externalDashboard = value; }
    }
}
