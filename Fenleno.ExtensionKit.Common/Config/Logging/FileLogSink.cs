/*
 * Configures file logging: the folder where log files are written and the retention policy for
 * them, with the folder shown as the entry's name in the editor.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Folder))]
    public class FileLogSink : Sink
    {
        /// <summary>
        /// The default path appears here and in the editor attribute below; change both together so
        /// new and edited configurations agree.
        /// </summary>
        string folder = "C:/Fenleno/ExtensionKit/VAF/logs/";
        RetentionPolicy retentionPolicy = new RetentionPolicy();

        [DataMember(Order = 10, Name = nameof(Folder))]
        [JsonConfEditor(Label = "Folder", DefaultValue = "C:/Fenleno/ExtensionKit/VAF/logs/", HelpText = "Folder where log files will be generated.")]
        public string Folder
        {
            get
            {
                return folder;
            }
            set
            {
                folder = value;
            }
        }

        [DataMember(Order = 11, Name = nameof(RetentionPolicy))]
        [JsonConfEditor(Label = "Retention policy", HelpText = "Retention policy for log files.")]
        public RetentionPolicy RetentionPolicy 
        { 
            get
            {
                return retentionPolicy;
            } 
            set
            {
                retentionPolicy = value;
            }
        }
    }
}
