/*
 * Holds the settings that decide which Windows event log entries are copied into the application
 * logs. These are M-Files' own event logs and, optionally, further sources named in a set. Both
 * switches default to off and the source set starts empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
    [DataContract]
    public class EventLogForwarding
    {
        bool mFilesEventLogs = false;
        /// <summary>
        /// Backs AdditionalEventLogs; the field name differs from the property, but the serialized
        /// key follows the property.
        /// </summary>
        bool additionalLogs = false;
        /// <summary>
        /// A HashSet, so a source listed twice is kept once; the setter accepts any set, including
        /// null.
        /// </summary>
        HashSet<string> additionalEventLogSources = new HashSet<string>();

        [DataMember(Order = 1, Name = nameof(MFilesEventLogs))]
        [JsonConfEditor(DefaultValue = false, Label = "Include M-Files event logs", HelpText = "Specifies whether M-Files event logs are included in application logs.")]
        public virtual bool MFilesEventLogs
        {
            get
            {
                return mFilesEventLogs;
            }
            set
            {
                mFilesEventLogs = value;
            }
        }

        [DataMember(Order = 2, Name = nameof(AdditionalEventLogs))]
        [JsonConfEditor(DefaultValue = false, Label = "Include additional event logs", HelpText = "Specifies whether other events from event log are included in application logs.")]
        public virtual bool AdditionalEventLogs
        {
            get
            {
                return additionalLogs;
            }
            set
            {
                additionalLogs = value;
            }
        }

        /// <summary>
        /// The ShowWhen expression shows the source list in the editor only when the sibling
        /// AdditionalEventLogs value is true; otherwise it stays hidden.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(AdditionalEventLogSources))]
        [JsonConfEditor(IsRequired = false, Hidden = true,
  ShowWhen = ".parent._children{.key == 'AdditionalEventLogs' && .value == true }", ChildName = "Source",
  Label = "Additional event log sources", HelpText = "Additional event logs sources whose events are included in application logs.")]
        public virtual HashSet<string> AdditionalEventLogSources
        {
            get
            {
                return additionalEventLogSources;
            }
            set
            {
                additionalEventLogSources = value;
            }
        }
    }
}
