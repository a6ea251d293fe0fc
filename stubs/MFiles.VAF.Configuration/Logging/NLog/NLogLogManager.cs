// Stand-in for MFiles.VAF.Configuration.Logging.NLog: the log manager that applies an
// NLogLoggingConfiguration to NLog's global configuration (targets and rules) and hands out NLog-backed loggers.
using System;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Configuration.Logging.NLog.Configuration;
using NLogLib = global::NLog;

namespace MFiles.VAF.Configuration.Logging.NLog
{
	/// <summary>Log manager backed by NLog.</summary>
	public partial class NLogLogManager : ILogManager
	{
		/// <summary>NLog's own factory: the program's loggers (NLog.LogManager.GetCurrentClassLogger) write
		/// through the targets configured here.</summary>
		private NLogLib.LogFactory factory => NLogLib.LogManager.LogFactory;

		public Vault Vault { get; private set; }

		public void Initialize(Vault vault, ILoggingConfiguration configuration)
		{
			Vault = vault;
			UpdateConfiguration(configuration);
		}

		/// <summary>Builds the NLog configuration: one rule per enabled target, from its minimum level.</summary>
		public void UpdateConfiguration(ILoggingConfiguration configuration)
		{
			var config = new NLogLib.Config.LoggingConfiguration(factory);
			if (configuration != null && configuration.Enabled && configuration is NLogLoggingConfiguration nlogConfiguration)
			{
				foreach (var targetConfiguration in nlogConfiguration.GetAllLogTargetConfigurations())
				{
					if (targetConfiguration == null || !targetConfiguration.Enabled) continue;
					var target = targetConfiguration.AsNLogTarget();
					if (target == null) continue;
					if (string.IsNullOrEmpty(target.Name)) target.Name = targetConfiguration.Name ?? targetConfiguration.TypeName;
					config.AddTarget(target);
					var level = NLogLib.LogLevel.FromString(string.IsNullOrEmpty(targetConfiguration.MinimumLogLevel) ? "Info" : targetConfiguration.MinimumLogLevel);
					foreach (var pattern in (targetConfiguration.LoggerNamePatterns?.Count > 0 ? targetConfiguration.LoggerNamePatterns : new System.Collections.Generic.List<string> { "*" }))
						config.AddRule(level, NLogLib.LogLevel.Fatal, target, pattern);
				}
			}
			factory.Configuration = config;
		}

		public ILogger GetLogger(string name) => new NLogLogger(factory.GetLogger(name ?? "Default"));

		public void Shutdown() => factory.Shutdown();
	}

	/// <summary>An ILogger writing to an NLog logger.</summary>
	public partial class NLogLogger : ILogger
	{
		private readonly NLogLib.Logger logger;

		public NLogLogger(NLogLib.Logger logger) { this.logger = logger; }

		public string Name => logger.Name;

		public void Trace(string message, params object[] args) => logger.Trace(message, args);
		public void Debug(string message, params object[] args) => logger.Debug(message, args);
		public void Info(string message, params object[] args) => logger.Info(message, args);
		public void Warn(string message, params object[] args) => logger.Warn(message, args);
		public void Error(string message, params object[] args) => logger.Error(message, args);
		public void Fatal(string message, params object[] args) => logger.Fatal(message, args);
		public void Trace(Exception exception, string message, params object[] args) => logger.Trace(exception, message, args);
		public void Debug(Exception exception, string message, params object[] args) => logger.Debug(exception, message, args);
		public void Info(Exception exception, string message, params object[] args) => logger.Info(exception, message, args);
		public void Warn(Exception exception, string message, params object[] args) => logger.Warn(exception, message, args);
		public void Error(Exception exception, string message, params object[] args) => logger.Error(exception, message, args);
		public void Fatal(Exception exception, string message, params object[] args) => logger.Fatal(exception, message, args);
	}
}
