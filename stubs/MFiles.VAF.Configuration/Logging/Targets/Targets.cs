// Stand-in for MFiles.VAF.Configuration.Logging.Targets: configuration of the log targets (where log
// events go), each turned into an NLog target.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NLogLib = global::NLog;

namespace MFiles.VAF.Configuration.Logging.Targets
{
	/// <summary>Common settings of a log target.</summary>
	[DataContract]
	public abstract partial class NLogLogTargetConfigurationBase
	{
		/// <summary>Short name of the kind of target ("File", "EventLog", ...).</summary>
		public abstract string TypeName { get; }

		[DataMember(Order = 0, Name = "Enabled")]
		[JsonConfEditor(Label = "Enabled", DefaultValue = true)]
		public bool Enabled { get; set; } = true;

		[DataMember(Order = 1, Name = "Name")]
		[JsonConfEditor(Label = "Name")]
		public string Name { get; set; }

		/// <summary>Lowest level written: Trace, Debug, Info, Warn, Error or Fatal.</summary>
		[DataMember(Order = 2, Name = "MinimumLogLevel")]
		[JsonConfEditor(Label = "Minimum log level", DefaultValue = "Info")]
		public string MinimumLogLevel { get; set; } = "Info";

		/// <summary>Logger name patterns written to this target ("*" = all).</summary>
		[DataMember(Order = 3, Name = "LoggerNamePatterns")]
		[JsonConfEditor(Label = "Loggers", Hidden = true)]
		public List<string> LoggerNamePatterns { get; set; } = new List<string>();

		/// <summary>Layout of a log line.</summary>
		[DataMember(Order = 4, Name = "Layout")]
		[JsonConfEditor(Label = "Layout", Hidden = true)]
		public string Layout { get; set; } = "${longdate}|${level:uppercase=true}|${logger}|${message}${onexception:|${exception:format=tostring}}";

		/// <summary>The NLog target this configuration describes.</summary>
		public abstract NLogLib.Targets.Target AsNLogTarget();
	}

	/// <summary>The default target: a file per vault application in the log folder.</summary>
	[DataContract]
	public partial class DefaultTargetConfiguration : NLogLogTargetConfigurationBase
	{
		public override string TypeName => "Default";

		/// <summary>Off until configured (the editor shows it as "not configured, not enabled").</summary>
		public DefaultTargetConfiguration() { Enabled = false; }

		[DataMember(Order = 1, Name = "Folder")]
		[JsonConfEditor(Label = "Folder")]
		public string Folder { get; set; } = "Logs";

		public override NLogLib.Targets.Target AsNLogTarget() => new NLogLib.Targets.FileTarget(Name ?? "Default")
		{
			FileName = System.IO.Path.Combine(Folder ?? "Logs", "${shortdate}.log"),
			Layout = Layout
		};
	}

	/// <summary>A log file.</summary>
	[DataContract]
	public partial class FileTargetConfiguration : NLogLogTargetConfigurationBase
	{
		public override string TypeName => "File";

		[DataMember(Order = 1, Name = "FileName")]
		[JsonConfEditor(Label = "File name", IsRequired = true)]
		public string FileName { get; set; }

		[DataMember(Order = 2, Name = "ArchiveAboveSizeKB")]
		[JsonConfIntegerEditor(Label = "Archive above size (kB)", Min = 0, DefaultValue = 0)]
		public int ArchiveAboveSizeKB { get; set; }

		[DataMember(Order = 3, Name = "MaxArchiveFiles")]
		[JsonConfIntegerEditor(Label = "Maximum archive files", Min = 0, DefaultValue = 0)]
		public int MaxArchiveFiles { get; set; }

		public override NLogLib.Targets.Target AsNLogTarget()
		{
			var t = new NLogLib.Targets.FileTarget(Name ?? "File") { FileName = FileName ?? "log.txt", Layout = Layout };
			if (ArchiveAboveSizeKB > 0) t.ArchiveAboveSize = ArchiveAboveSizeKB * 1024L;
			if (MaxArchiveFiles > 0) t.MaxArchiveFiles = MaxArchiveFiles;
			return t;
		}
	}

	/// <summary>The Windows event log. Written through NLog's method-call target into the system's
	/// event log where one exists; elsewhere the events go to standard error.</summary>
	[DataContract]
	public partial class EventLogTargetConfiguration : NLogLogTargetConfigurationBase
	{
		public override string TypeName => "EventLog";

		[DataMember(Order = 1, Name = "Source")]
		[JsonConfEditor(Label = "Source")]
		public string Source { get; set; } = "M-Files";

		[DataMember(Order = 2, Name = "Log")]
		[JsonConfEditor(Label = "Log")]
		public string Log { get; set; } = "Application";

		public override NLogLib.Targets.Target AsNLogTarget()
		{
			var source = Source;
			var log = Log;
			return new NLogLib.Targets.MethodCallTarget(Name ?? "EventLog", (e, args) =>
			{
				var text = e.FormattedMessage + (e.Exception != null ? Environment.NewLine + e.Exception : "");
				try
				{
					var type = e.Level >= NLogLib.LogLevel.Error ? System.Diagnostics.EventLogEntryType.Error
						: e.Level == NLogLib.LogLevel.Warn ? System.Diagnostics.EventLogEntryType.Warning : System.Diagnostics.EventLogEntryType.Information;
					using (var el = new System.Diagnostics.EventLog(log ?? "Application") { Source = source ?? "M-Files" })
						el.WriteEntry(text, type);
				}
				catch (Exception)
				{
					Console.Error.WriteLine($"[{log}/{source}] {e.Level}: {text}");
				}
			});
		}
	}

	/// <summary>A database table (ADO.NET).</summary>
	[DataContract]
	public partial class DatabaseTargetConfiguration : NLogLogTargetConfigurationBase
	{
		public override string TypeName => "Database";

		[DataMember(Order = 1, Name = "ConnectionString")]
		[JsonConfEditor(Label = "Connection string", IsRequired = true)]
		[Security(IsPassword = true)]
		public string ConnectionString { get; set; }

		[DataMember(Order = 2, Name = "DbProvider")]
		[JsonConfEditor(Label = "Provider", DefaultValue = "sqlserver")]
		public string DbProvider { get; set; } = "sqlserver";

		[DataMember(Order = 3, Name = "CommandText")]
		[JsonConfEditor(Label = "Command text")]
		public string CommandText { get; set; } = "INSERT INTO Log (Logged, Level, Logger, Message) VALUES (@logged, @level, @logger, @message)";

		public override NLogLib.Targets.Target AsNLogTarget()
		{
			var t = new NLogLib.Targets.MethodCallTarget(Name ?? "Database", (e, args) =>
			{
				try
				{
					var factory = System.Data.Common.DbProviderFactories.GetFactory(DbProvider == "sqlserver" ? "System.Data.SqlClient" : DbProvider);
					using (var c = factory.CreateConnection())
					{
						c.ConnectionString = ConnectionString;
						c.Open();
						using (var cmd = c.CreateCommand())
						{
							cmd.CommandText = CommandText;
							void Add(string n, object v) { var p = cmd.CreateParameter(); p.ParameterName = n; p.Value = v ?? DBNull.Value; cmd.Parameters.Add(p); }
							Add("@logged", e.TimeStamp);
							Add("@level", e.Level.Name);
							Add("@logger", e.LoggerName);
							Add("@message", e.FormattedMessage + (e.Exception != null ? Environment.NewLine + e.Exception : ""));
							cmd.ExecuteNonQuery();
						}
					}
				}
				catch (Exception ex)
				{
					NLogLib.Common.InternalLogger.Error(ex, "Database log target failed.");
				}
			});
			return t;
		}
	}

	/// <summary>E-mail of log events. NLog 5's mail target lives in another package, so the
	/// message is sent here with System.Net.Mail.</summary>
	[DataContract]
	public partial class MailTargetConfiguration : NLogLogTargetConfigurationBase
	{
		public override string TypeName => "Mail";

		[DataMember(Order = 1, Name = "SmtpServer")]
		[JsonConfEditor(Label = "SMTP server", IsRequired = true)]
		public string SmtpServer { get; set; }

		[DataMember(Order = 2, Name = "SmtpPort")]
		[JsonConfIntegerEditor(Label = "SMTP port", DefaultValue = 25, Min = 1, Max = 65535)]
		public int SmtpPort { get; set; } = 25;

		[DataMember(Order = 3, Name = "EnableSsl")]
		[JsonConfEditor(Label = "Use SSL", DefaultValue = false)]
		public bool EnableSsl { get; set; }

		[DataMember(Order = 4, Name = "UserName")]
		[JsonConfEditor(Label = "User name")]
		public string UserName { get; set; }

		[DataMember(Order = 5, Name = "Password")]
		[JsonConfEditor(Label = "Password")]
		[Security(IsPassword = true)]
		public string Password { get; set; }

		[DataMember(Order = 6, Name = "From")]
		[JsonConfEditor(Label = "From", IsRequired = true)]
		public string From { get; set; }

		[DataMember(Order = 7, Name = "To")]
		[JsonConfEditor(Label = "To", IsRequired = true)]
		public string To { get; set; }

		[DataMember(Order = 8, Name = "Subject")]
		[JsonConfEditor(Label = "Subject")]
		public string Subject { get; set; } = "Log event";

		public override NLogLib.Targets.Target AsNLogTarget()
		{
			return new NLogLib.Targets.MethodCallTarget(Name ?? "Mail", (e, args) =>
			{
				try
				{
					using (var client = new System.Net.Mail.SmtpClient(SmtpServer, SmtpPort) { EnableSsl = EnableSsl })
					{
						if (!string.IsNullOrEmpty(UserName)) client.Credentials = new System.Net.NetworkCredential(UserName, Password);
						client.Send(From, To, Subject, $"{e.TimeStamp:u} {e.Level} {e.LoggerName}: {e.FormattedMessage}{(e.Exception != null ? Environment.NewLine + e.Exception : "")}");
					}
				}
				catch (Exception ex)
				{
					NLogLib.Common.InternalLogger.Error(ex, "Mail log target failed.");
				}
			});
		}
	}
}
