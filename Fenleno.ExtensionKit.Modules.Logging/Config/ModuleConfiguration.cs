/*
 * Defines serializable configuration types for log output: a base sink with an on/off switch, a
 * dashboard sink that adds display, length, polling and throughput limits, and a per-level count
 * of log files to keep. The DataMember names and orders fix the stored keys, while the
 * JsonConfEditor attributes give the editor its defaults, ranges and help text. Each property
 * initializer repeats its attribute's DefaultValue, so an instance built in code starts with the
 * values the editor offers.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    public class Sink
    {
        /// <summary>
        /// Virtual so that a derived sink can re-declare the member with its own editor help text
        /// under the same serialized name.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(Enabled))]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to specified destination.")]
        public virtual bool Enabled { get; set; } = true;
    }

    [DataContract]
    public class AppDashboardSink : Sink
    {
        /// <summary>
        /// Re-declared only to change the editor text; the default stays true, as in the base
        /// class.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(Enabled))]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to dashboard.")]
        public override bool Enabled { get; set; } = true;

        [DataMember(Order = 1, Name = nameof(MaxNoOfEventsToKeep))]
        [JsonConfIntegerEditor(DefaultValue = 100, Min = 0, Max = 500, Label = "Max events displayed" ,HelpText = "Maximum number of events per module to display on dashboard." )]
        public int MaxNoOfEventsToKeep { get; set; } = 100;

        [DataMember(Order = 2, Name = nameof(MaxMessageLength))]
        [JsonConfIntegerEditor(DefaultValue = 4000, Min = 10, Max = int.MaxValue, Label = "Max message length", HelpText = "Maximum length of a single event message.")]
        public int MaxMessageLength { get; set; } = 4000;

        /// <summary>
        /// Stored under PeriodicCheckFrequencySec rather than the property name, so renaming the
        /// property does not change the saved key; the value is in seconds, from 2 to 600.
        /// </summary>
        [DataMember(Order = 3, Name = "PeriodicCheckFrequencySec")]
        [JsonConfIntegerEditor(DefaultValue = 5, Min = 2, Max = 600, Label = "Check frequency (sec)", HelpText = "Frequency of periodic check for new events (in seconds).")]
        public int CheckFrequency { get; set; } = 5;

        /// <summary>
        /// The default of 10 must stay within the editor range of 1 to 1000000.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(Throughput))]
        [JsonConfIntegerEditor(DefaultValue = 10, Min = 1, Max = 1000000, Label = "Throughput (logs per sec)", HelpText = "Expected number of events per second.")]
        public int Throughput { get; set; } = 10;
    }

    [DataContract]
    public class RetentionPolicy
    {
        /// <summary>
        /// Each level keeps a number of files rather than an age, and the minimum is 0 because 0 is
        /// the setting that keeps every file.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(Verbose))]
        [JsonConfIntegerEditor(Label = "Verbose logs retention", DefaultValue = 7, Min = 0, HelpText = "Number of verbose log files to keep. Set to 0 to retain all files.")]
        public int Verbose { get; set; } = 7;

        [DataMember(Order = 1, Name = nameof(Debug))]
        [JsonConfIntegerEditor(Label = "Debug logs retention", DefaultValue = 7, Min = 0, HelpText = "Number of debug log files to keep. Set to 0 to retain all files.")]
        public int Debug { get; set; } = 7;

        /// <summary>
        /// Information and Error keep 30 files by default, against 7 for Verbose and Debug.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Information))]
        [JsonConfIntegerEditor(Label = "Information logs retention", DefaultValue = 30, Min = 0, HelpText = "Number of information log files to keep. Set to 0 to retain all files.")]
        public int Information { get; set; } = 30;

        [DataMember(Order = 3, Name = nameof(Error))]
        [JsonConfIntegerEditor(Label = "Error logs retention", DefaultValue = 30, Min = 0, HelpText = "Number of error log files to keep. Set to 0 to retain all files.")]
        public int Error { get; set; } = 30;
    }
}
