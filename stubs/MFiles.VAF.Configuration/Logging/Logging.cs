// Stand-in for MFiles.VAF.Configuration.Logging: the application-wide log manager that a vault
// application sets up from its logging configuration, and the logger interface it hands out.
// The work is handed on to NLog.
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace MFiles.VAF.Configuration.Logging
{
	/// <summary>A logging configuration that the log manager can apply.</summary>
	public interface ILoggingConfiguration
	{
		/// <summary>Whether logging is on at all.</summary>
		bool Enabled { get; }
	}

	/// <summary>A logger.</summary>
	public interface ILogger
	{
		string Name { get; }
		void Trace(string message, params object[] args);
		void Debug(string message, params object[] args);
		void Info(string message, params object[] args);
		void Warn(string message, params object[] args);
		void Error(string message, params object[] args);
		void Fatal(string message, params object[] args);
		void Trace(Exception exception, string message, params object[] args);
		void Debug(Exception exception, string message, params object[] args);
		void Info(Exception exception, string message, params object[] args);
		void Warn(Exception exception, string message, params object[] args);
		void Error(Exception exception, string message, params object[] args);
		void Fatal(Exception exception, string message, params object[] args);
	}

	/// <summary>What a log manager implementation does.</summary>
	public interface ILogManager
	{
		void Initialize(Vault vault, ILoggingConfiguration configuration);
		void UpdateConfiguration(ILoggingConfiguration configuration);
		ILogger GetLogger(string name);
		void Shutdown();
	}

	/// <summary>The application-wide log manager: set Current, Initialize, then GetLogger.</summary>
	public static partial class LogManager
	{
		private static ILogManager current;

		/// <summary>The implementation in use (NLog by default).</summary>
		public static ILogManager Current
		{
			get => current ??= new NLog.NLogLogManager();
			set => current = value;
		}

		public static void Initialize(Vault vault, ILoggingConfiguration configuration) => Current.Initialize(vault, configuration);

		public static void UpdateConfiguration(ILoggingConfiguration configuration) => Current.UpdateConfiguration(configuration);

		public static ILogger GetLogger(Type type) => Current.GetLogger(type?.FullName ?? "Default");

		public static ILogger GetLogger(string name) => Current.GetLogger(name);

		public static ILogger GetLogger<T>() => GetLogger(typeof(T));

		public static void Shutdown() => current?.Shutdown();
	}
}
