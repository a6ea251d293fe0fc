/*
 * Settings for the file destination: an enabled switch, the target folder, a per-file size limit
 * and a retention policy. NameMember = "Folder" makes the editor use the folder value as this
 * entry's display name. Each field default matches the DefaultValue on its editor attribute, so a
 * new instance and the editor start out the same.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    [JsonConfEditor( NameMember = "Folder" )]
    public class FileLogSink : Sink
    {
        private bool _enabled = true;
        /// <summary>
        /// Uses forward slashes, and the string is identical to the editor DefaultValue below.
        /// </summary>
        private string _folder = @"C:/Fenleno/ExtensionKit/VAF/logs/";
        /// <summary>
        /// Held in megabytes, as the serialized name LogFileSizeLimitMegaBytes states, so the
        /// default of 400 stands for about 400 MB per file.
        /// </summary>
        private int _logFileSizeLimit = 400; // MB
        /// <summary>
        /// Created up front, so a new instance carries a retention policy with its own defaults
        /// instead of null.
        /// </summary>
        private RetentionPolicy _retentionPolicy = new RetentionPolicy();

        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(
            DefaultValue = true,
            HelpText = "Specifies whether logs are sent to file on disk."
        )]
        public override bool Enabled { get => _enabled; set => _enabled = value; }

        [DataMember(Order = 10, Name = "Folder")]
        [JsonConfEditor(
            Label = "Folder",
            DefaultValue = @"C:/Fenleno/ExtensionKit/VAF/logs/",
            HelpText = "Folder where log files will be generated."
        )]
        public string Folder { get => _folder; set => _folder = value; }

        /// <summary>
        /// IsRequired is false, so the editor accepts the value being left out.
        /// </summary>
        [DataMember(Order = 11, Name = "LogFileSizeLimitMegaBytes")]
        [JsonConfIntegerEditor(
            Label = "Logs file size limit (MB)",
            IsRequired = false,
            DefaultValue = 400, HelpText = "The approximate maximum size, in bytes, to which a single log file will be allowed to grow. When the file size limit is reached, a new file will be created. Filenames will have a number appended in the format <code>_NNN</code>, with the first filename given no number. Requires vault restart for changes to take effect."
        )]
        public int LogFileSizeLimitMegaBytes
        {
            get => _logFileSizeLimit;
            set => _logFileSizeLimit = value;
        }

        [DataMember(Order = 12, Name = "RetentionPolicy")]
        [JsonConfEditor(
            Label = "Retention policy",
            HelpText = "Retention policy for log files. Requires vault restart for changes to take effect."
        )]
        public RetentionPolicy RetentionPolicy
        {
            get => _retentionPolicy;
            set => _retentionPolicy = value;
        }
    }
}
