/*
 * Configures sending logs to the Windows event log; unlike the dashboard sink it is enabled by
 * default, both in the field and in the editor default.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
    [DataContract]
    public class EventLogSink : Sink
    {
        bool enabled = true;

        [DataMember(Order = 0, Name = nameof(Enabled))]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to Windows event log.")]
        public override bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
    }
}
