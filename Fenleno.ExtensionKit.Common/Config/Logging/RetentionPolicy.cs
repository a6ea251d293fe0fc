/*
 * Sets how many days log files are kept per severity group: verbose 7, information 30 and error 30
 * by default, with 0 meaning keep every file.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
    [DataContract]
    public class RetentionPolicy
    {
        /// <summary>
        /// Field defaults repeat the editor DefaultValue numbers; keep both in step.
        /// </summary>
        int debugLogsDays = 7;
        int informationLogsDays = 30;
        int errorLogsDays = 30;

        /// <summary>
        /// The property is named Debug but is serialized and labelled as Verbose, so stored
        /// configuration uses the key Verbose.
        /// </summary>
        [DataMember(Order = 1, Name = "Verbose")]
        [JsonConfIntegerEditor(Label = "Verbose logs retention (days)", DefaultValue = 7, Min = 0, HelpText = "Number of days to keep verbose logs for. Set to 0 to retain all files.")]
        public int Debug
        {
            get
            {
                return debugLogsDays;
            }
            // Min = 0 applies only in the editor; the setter stores negative numbers as given.
            set
            {
                debugLogsDays = value;
            }
        }

        [DataMember(Order = 2, Name = nameof(Information))]
        [JsonConfIntegerEditor(Label = "Information logs retention (days)", DefaultValue = 30, Min = 0, HelpText = "Number of days to keep information logs for. Set to 0 to retain all files.")]
        public int Information
        {
            get
            {
                return informationLogsDays;
            }
            set
            {
                informationLogsDays = value;
            }
        }

        [DataMember(Order = 3, Name = nameof(Error))]
        [JsonConfIntegerEditor(Label = "Error logs retention (days)", DefaultValue = 30, Min = 0, HelpText = "Number of days to keep error logs for. Set to 0 to retain all files.")]
        public int Error
        {
            get
            {
                return errorLogsDays;
            }
            set
            {
                errorLogsDays = value;
            }
        }
    }
}
