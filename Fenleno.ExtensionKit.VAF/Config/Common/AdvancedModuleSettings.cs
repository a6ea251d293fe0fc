/*
 * Holds serializable timing settings for running rules in the background. These are a delay before
 * execution, and a retry count and interval for COM errors. Each value's initializer matches the
 * DefaultValue in its editor attribute.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;

    [DataContract]
    public class AdvancedModuleSettings
    {
        /// <summary>
        /// The initializer matches the editor default, so an instance built in code has the same
        /// 5000 ms wait as one filled in by the editor.
        /// </summary>
        [DataMember(Name = "TimeToWait", Order = 1)]
        [JsonConfIntegerEditor(Label="Time to wait (ms)", DefaultValue=5000, IsRequired = false, HelpText = "Number of milliseconds to wait before executing any rule in background. This is needed so that M-Files can commit changes after object is checked-in.")]
        public int TimeToWait { get; set; } = 5000;

        /// <summary>
        /// The editor's Min = 0 allows zero retries, but the setter stores any value as given, with
        /// no range check.
        /// </summary>
        private int noOfRetries = 3;
        [DataMember(Order = 1, IsRequired = false, Name = "NoOfRetries")]
        [JsonConfIntegerEditor(Label = "Number of retries", Min = 0, IsRequired = false, DefaultValue = 3, HelpText = "Maximum number of times COM errors are retried.")]
        public int NoOfRetries
        {
            get => noOfRetries;
            set => noOfRetries = value;
        }

        /// <summary>
        /// This interval is in milliseconds. Like the retry count, the editor limits it to Min 0,
        /// while the setter stores any value.
        /// </summary>
        private int retryInterval = 5000;
        [DataMember(Order = 1, IsRequired = false, Name = "RetryInterval")]
        [JsonConfIntegerEditor(Label = "Retry interval (ms)", Min = 0, IsRequired = false, DefaultValue = 5000, HelpText = "Number of milliseconds to wait between retries.")]
        public int RetryInterval
        {
            get => retryInterval;
            set => retryInterval = value;
        }
    }
}
