/*
 * A Windows event log sink whose Enabled is a data member that defaults to true in both the
 * initializer and the editor.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Logging
{
    [DataContract]
    public class EventLogSink : Sink
    {
        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to Windows event log.")]
        public override bool Enabled { get; set; } = true;
    }
}
