// Stand-in for MFiles.VAF.Configuration.Logging.NLog.Configuration: the logging section of a vault
// application's configuration (on/off, the targets, advanced settings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration.Logging.Targets;

namespace MFiles.VAF.Configuration.Logging.NLog.Configuration
{
	/// <summary>Logging configuration applied to NLog.</summary>
	[DataContract]
	public partial class NLogLoggingConfiguration : ILoggingConfiguration
	{
		[DataMember(Order = 0, Name = "Enabled")]
		[JsonConfEditor(Label = "Enabled", DefaultValue = false)]
		public bool Enabled { get; set; }

		/// <summary>Every target configured: the public properties (of the actual type, so that derived
		/// configurations add their own) holding a target or a list of targets.</summary>
		public virtual IEnumerable<NLogLogTargetConfigurationBase> GetAllLogTargetConfigurations()
		{
			var seen = new HashSet<string>();
			foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (p.GetIndexParameters().Length > 0 || !seen.Add(p.Name)) continue;
				var value = p.GetValue(this);
				if (value is NLogLogTargetConfigurationBase single)
					yield return single;
				else if (value is IEnumerable list && !(value is string))
					foreach (var item in list.OfType<NLogLogTargetConfigurationBase>())
						yield return item;
			}
		}
	}

	/// <summary>Advanced logging settings.</summary>
	[DataContract]
	public partial class AdvancedConfiguration
	{
		/// <summary>Whether NLog's own diagnostics are written.</summary>
		[DataMember(Order = 0, Name = "InternalLogging")]
		[JsonConfEditor(Label = "Internal logging", DefaultValue = false)]
		public bool InternalLogging { get; set; }

		[DataMember(Order = 1, Name = "InternalLogFile")]
		[JsonConfEditor(Label = "Internal log file")]
		public string InternalLogFile { get; set; }

		[DataMember(Order = 2, Name = "InternalLogLevel")]
		[JsonConfEditor(Label = "Internal log level", DefaultValue = "Warn")]
		public string InternalLogLevel { get; set; } = "Warn";
	}
}
