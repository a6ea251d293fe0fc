// Stand-in for MFiles.VAF.Configuration.Properties: the texts that editor labels name as "$$Key".
using System.Collections.Generic;

namespace MFiles.VAF.Configuration.Properties
{
	public static partial class Resources
	{
		private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
		{
			["MFiles_VaultApplications_Logging_Advanced_Label"] = "Advanced",
			["MFiles_VaultApplications_Logging_Advanced_HelpText"] = "Advanced logging settings.",
			["NLog_DefaultTargetConfiguration_Label"] = "Default target",
			["NLog_DefaultTargetConfiguration_HelpText"] = "The default log target: a log file of the application.",
			["NLog_FileTargetConfiguration_Label"] = "File targets",
			["NLog_FileTargetConfiguration_HelpText"] = "Log files to write to.",
			["NLog_FileTargetConfiguration_ChildName"] = "File target",
			["NLog_EventLogConfiguration_Label"] = "Event log targets",
			["NLog_EventLogConfiguration_HelpText"] = "Event logs to write to.",
			["NLog_EventLogConfiguration_ChildName"] = "Event log target",
			["NLog_DatabaseTargetConfiguration_Label"] = "Database targets",
			["NLog_DatabaseTargetConfiguration_HelpText"] = "Database tables to write to.",
			["NLog_DatabaseTargetConfiguration_ChildName"] = "Database target",
			["NLog_MailTargetConfiguration_Label"] = "E-mail targets",
			["NLog_MailTargetConfiguration_HelpText"] = "E-mail addresses to send log events to.",
			["NLog_MailTargetConfiguration_ChildName"] = "E-mail target",
		};

		/// <summary>The text of a key; null when unknown.</summary>
		public static string GetString(string key) => key != null && Texts.TryGetValue(key, out var s) ? s : null;

		/// <summary>A label as shown: "$$Key" becomes the key's text (or the key when unknown); other labels stay.</summary>
		public static string Localize(string label)
		{
			if (label == null || !label.StartsWith("$$")) return label;
			var key = label.Substring(2);
			return GetString(key) ?? key;
		}
	}
}
