/*
 * Holds the retry and delay settings for a module as three integer options with editor defaults.
 * The backing fields start at the same values the editor's DefaultValue shows (3 retries, 5000 ms,
 * 0 ms delay), so a newly constructed instance and an untouched editor agree. The class only
 * stores values; any retry loop or queue delay that reads them is outside this file.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
	[DataContract]
	public partial class AdvancedModuleSettings
	{
		/// <summary>
		/// Min = 0 in the editor means zero retries is a valid setting.
		/// </summary>
		private int noOfRetries = 3;
		[DataMember(Order = 1, Name = "NoOfRetries")]
		[JsonConfIntegerEditor(Label = "Number of retries", 
			Min = 0, IsRequired = false, DefaultValue = 3, HelpText = "Maximum number of times COM errors are retried.")]
		public int NoOfRetries
		{
			get => noOfRetries;
			set => noOfRetries = value;
		}

		/// <summary>
		/// 5000 ms between attempts means three retries add up to at least 15 seconds of waiting.
		/// </summary>
		private int retryInterval = 5000;
		[DataMember(Order = 2, Name = "RetryInterval")]
		[JsonConfIntegerEditor(Label = "Retry interval (ms)", 
			Min = 0, IsRequired = false, 
            DefaultValue = 5000, HelpText = "Number of milliseconds to wait between retries.")]
		public int RetryInterval
		{
			get => retryInterval;
			set => retryInterval = value;
		}

		/// <summary>
		/// Has no Min, unlike the other two options, and the default of 0 adds no delay.
		/// </summary>
		private int timeToWait = 0;
		[DataMember(Order = 3, Name = "TimeToWait")]
		[JsonConfIntegerEditor(Label = "Task processing delay (ms)", DefaultValue = 0, 
            IsRequired = false, 
            HelpText = "Delay execution of every task from Background rules queues the specified number of milliseconds. " +
                "\nUse with caution."
        )]
		public int TimeToWait
		{
			get => timeToWait;
			set => timeToWait = value;
		}
	}
}
