/*
 * Serilog helpers built around M-Files named value storage. One registers a sink that keeps a
 * limited number of recent events there. Another reads the stored JSON back into a list of module
 * events. The last renders a log message and, for COM exceptions, appends the first line of the
 * exception message.
 */
namespace Fenleno.ExtensionKit.VAF.Logging
{
    using MFilesAPI;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Serilog;
    using Serilog.Configuration;
    using Serilog.Core;
    using Serilog.Events;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Fenleno.ExtensionKit.VAF.Common;
    using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;

    public static class NamedValueStorageSinkExtensions
    {
        public static LoggerConfiguration NamedValueStorageSink(
                       this LoggerSinkConfiguration loggerConfiguration, Vault vault,
                       IFormatProvider formatProvider = null, int numberOfEventsToKeep = 10)
        {
            // When called on a null configuration, this returns null instead of throwing.
            if (loggerConfiguration == null) { return null; }

            return loggerConfiguration.Sink(new NamedValueStorageSink(
                vault, formatProvider, numberOfEventsToKeep));
        }
        public static List<ModuleEvent> GetEventsFromNVS(this Vault vault, string rule)
        {
            // A missing value becomes an empty string. Missing and blank storage both give an
            // empty list, and a stored JSON null does too, through the check below.
            var json = NamedValueStorageOperations.GetValueFromNVS(vault, rule, null, MFNamedValueType.MFConfigurationValue) ?? string.Empty;

            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<ModuleEvent>();
            }
            else
            {
                var results = JsonConvert.DeserializeObject<List<ModuleEvent>>(json);

                if (results == null) { return new List<ModuleEvent>(); }

                return results;
            }
        }
        public static string RenderLogMessage(this LogEvent logEvent, IFormatProvider formatProvider = null)
        {
            string output = logEvent?.RenderMessage(formatProvider);

            if (logEvent?.Exception == null) { return output; }

            if (!(logEvent.Exception is System.Runtime.InteropServices.COMException comException)) { return output; }

            if (comException.Message == null) { return output; }

            // Only the first line is kept. For "Not found.\r\nMore" the index is 10, so "Not
            // found." is appended. With no line break, or with one at index 0, the whole message
            // is appended.
            int lineBreakIndex = comException.Message.IndexOfAny(new[] { '\r', '\n' });
            if (lineBreakIndex <= 0)
            {
                lineBreakIndex = comException.Message.Length;
            }

            return output + " " + comException.Message.Substring(0, lineBreakIndex);
        }
    }
}
