/*
 * Chooses which event log sources are forwarded, using two switches that both start off. The
 * AdditionalEventLogSources list appears in the editor only while AdditionalEventLogs is true. The
 * members are virtual, so a subclass can change how each value is read or stored.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    public class EventLogForwarding
    {
        private bool _mFilesEventLogs = false;
        private bool _additionalEventLogs = false;
        /// <summary>
        /// A HashSet with the default comparer, so an exact duplicate source name is stored once
        /// while names that differ only in case stay separate; it starts empty rather than null.
        /// </summary>
        private HashSet<string> _additionalEventLogSources = new HashSet<string>();

        [DataMember(Order = 1, Name = "MFilesEventLogs")]
        [JsonConfEditor(
            DefaultValue = false,
            Label = "Include M-Files event logs",
            HelpText = "Specifies whether M-Files event logs are forwarded to external dashboard."
        )]
        public virtual bool MFilesEventLogs
        {
            get => _mFilesEventLogs;
            set => _mFilesEventLogs = value;
        }

        [DataMember(Order = 2, Name = "AdditionalEventLogs")]
        [JsonConfEditor(
            DefaultValue = false,
            Label = "Include additional event logs",
            HelpText = "Specifies whether other events from event log are forwarded to external dashboard."
        )]
        public virtual bool AdditionalEventLogs
        {
            get => _additionalEventLogs;
            set => _additionalEventLogs = value;
        }

        /// <summary>
        /// Hidden keeps the list out of view by default, and ShowWhen shows it once the sibling key
        /// AdditionalEventLogs holds true; ChildName labels each entry as Source.
        /// </summary>
        [DataMember(Order = 3, Name = "AdditionalEventLogSources")]
        [JsonConfEditor(
          IsRequired = false,
          Hidden = true,
          ShowWhen = ".parent._children{.key == 'AdditionalEventLogs' && .value == true }",
          ChildName = "Source",
          Label = "Additional event log sources",
          HelpText = "Additional event logs sources whose events are forwarded to external dashboard."
        )]
        public virtual HashSet<string> AdditionalEventLogSources
        {
            get => _additionalEventLogSources;
            set => _additionalEventLogSources = value;
        }
    }
}
