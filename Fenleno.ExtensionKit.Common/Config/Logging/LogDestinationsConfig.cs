/*
 * Groups the three log destinations (file, Windows event log and external dashboard) into one
 * configuration block. Each starts as a fresh sink object so its own defaults apply.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
    [DataContract]
    public class LogDestinationsConfig
    {
        FileLogSink fileSink = new FileLogSink();
        EventLogSink eventLogSink = new EventLogSink();
        DashboardSink dashboardSink = new DashboardSink();

        /// <summary>
        /// Orders start at 11, so these members are written after any lower-ordered members when
        /// serialized.
        /// </summary>
        [DataMember(Order = 11, Name = nameof(File))]
        [JsonConfEditor(Label = "File", HelpText = "File log settings. Application restart is required for changes to this setting to take effect.")]
        public FileLogSink File
        {
            get
            {
                return fileSink;
            }
            set
            {
                fileSink = value;
            }
        }

        [DataMember(Order = 12, Name = nameof(EventLog))]
        [JsonConfEditor(Label = "Event log", HelpText = "Event log settings. Application restart is required for changes to this setting to take effect.")]
        public EventLogSink EventLog
        {
            get
            {
                return eventLogSink;
            }
            set
            {
                eventLogSink = value;
            }
        }

        /// <summary>
        /// Unlike its siblings, the serialized key is the literal "External dashboard" rather than
        /// nameof, so renaming the property leaves stored configuration readable, while changing
        /// this string would not.
        /// </summary>
        [DataMember(Order = 13, Name = "External dashboard")]
        [JsonConfEditor(Label = "External dashboard", HelpText = "External logs dashboard settings. Application restart is required for changes to this setting to take effect.")]
        public DashboardSink Dashboard
        {
            get
            {
                return dashboardSink;
            }
            set
            {
                dashboardSink = value;
            }
        }
    }
}
