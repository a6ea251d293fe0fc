/*
 * Settings that control which event log entries are copied into application logs. One flag covers
 * M-Files event logs and another covers other sources. Those other sources are named in a set that
 * the editor shows only while the second flag is true. The members are virtual, so a derived class
 * can override them with other defaults or attributes.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Config.Logging
{
    [DataContract]
    public class EventLogForwarding
    {
        [DataMember(Order = 1, Name = "MFilesEventLogs")]
        [JsonConfEditor(DefaultValue = false, Label = "Include M-Files event logs", HelpText = "Specifies whether M-Files event logs are included in application logs.")]
        public virtual bool MFilesEventLogs { get; set; }

        [DataMember(Order = 2, Name = "AdditionalEventLogs")]
        [JsonConfEditor(DefaultValue = false, Label = "Include additional event logs", HelpText = "Specifies whether other events from event log are included in application logs.")]
        public virtual bool AdditionalEventLogs { get; set; }

        /// <summary>
        /// A HashSet drops duplicate source names. Its default comparer is case-sensitive, so names
        /// that differ only in case are kept as separate entries. It starts empty rather than null.
        /// </summary>
        [DataMember(Order = 3, Name = "AdditionalEventLogSources")]
        [JsonConfEditor(IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'AdditionalEventLogs' && .value == true }", ChildName = "Source", Label = "Additional event log sources", HelpText ="Additional event logs sources whose events are included in application logs.")]
        public virtual HashSet<string> AdditionalEventLogSources { get; set; } = new HashSet<string>();

    }
}
