// Stand-in for MFiles.VAF.Common.SysUtils (the Windows event log helpers) and
// MFiles.VAF.Common.ApplicationDefinition (the application's appdef.xml values).
// The event log is written to standard error (and kept in memory for the host to read).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MFiles.VAF.Common
{
    public static partial class SysUtils
    {
        private static readonly List<string> entries = new List<string>();
        /// <summary>Everything reported to the "event log" so far (for the host program).</summary>
        public static IReadOnlyList<string> EventLogEntries { get { lock (entries) return entries.ToArray(); } }

        public static void ReportToEventLog(string source, string message, EventLogEntryType type)
        {
            var line = $"[{type}] {source}: {message}";
            lock (entries) entries.Add(line);
            Console.Error.WriteLine(line);
        }
        public static void ReportToEventLog(string message, EventLogEntryType type) => ReportToEventLog(ApplicationDefinition.Name, message, type);
        public static void ReportErrorToEventLog(string source, string message, Exception ex = null)
            => ReportToEventLog(source, ex == null ? message : message + " " + ex.Message, EventLogEntryType.Error);
        public static void ReportErrorToEventLog(string message, Exception ex = null) => ReportErrorToEventLog(ApplicationDefinition.Name, message, ex);
        public static void ReportWarningToEventLog(string source, string message, Exception ex = null)
            => ReportToEventLog(source, ex == null ? message : message + " " + ex.Message, EventLogEntryType.Warning);
        public static void ReportWarningToEventLog(string message, Exception ex = null) => ReportWarningToEventLog(ApplicationDefinition.Name, message, ex);
        public static void ReportInfoToEventLog(string source, string message) => ReportToEventLog(source, message, EventLogEntryType.Information);
        public static void ReportInfoToEventLog(string message) => ReportInfoToEventLog(ApplicationDefinition.Name, message);
    }

    /// <summary>The values of the application definition; the host (or VaultApplicationBase) may set them.</summary>
    public static partial class ApplicationDefinition
    {
        public static string Name { get; set; } = "Vault application";
        public static Version Version { get; set; } = new Version(1, 0, 0, 0);
        public static string Copyright { get; set; } = "";
        public static string Publisher { get; set; } = "";
        public static string Description { get; set; } = "";
        public static Version RequiredMFilesVersion { get; set; } = new Version(22, 0, 0, 0);
        public static string Guid { get; set; } = "";
        internal static bool FromAssemblySet;

        /// <summary>Fills the values from the application's assembly attributes (once).</summary>
        public static void LoadFrom(System.Reflection.Assembly assembly)
        {
            if (FromAssemblySet || assembly == null) return;
            FromAssemblySet = true;
            var n = assembly.GetName();
            var title = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyTitleAttribute));
            var company = (System.Reflection.AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyCompanyAttribute));
            var copyright = (System.Reflection.AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyCopyrightAttribute));
            var desc = (System.Reflection.AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyDescriptionAttribute));
            Name = title?.Title ?? n.Name;
            if (n.Version != null) Version = n.Version;
            Publisher = company?.Company ?? Publisher;
            Copyright = copyright?.Copyright ?? Copyright;
            Description = desc?.Description ?? Description;
        }
    }
}
