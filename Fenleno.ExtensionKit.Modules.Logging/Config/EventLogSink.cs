/*
 * Switches the Windows event log destination and is on by default; it overrides Sink's Enabled and
 * serializes that member first, at Order 0.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    public class EventLogSink : Sink
    {
        private bool _enabled = true;

        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(
            DefaultValue = true,
            HelpText = "Specifies whether logs are sent to Windows event log."
        )]
        public override bool Enabled { get => _enabled; set => _enabled = value; }
    }
}
