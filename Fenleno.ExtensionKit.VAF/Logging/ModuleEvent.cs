/*
 * Holds one module log entry for JSON storage: level, time, rendered message and rule. The level
 * is written as its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using System;

namespace Fenleno.ExtensionKit.VAF.Logging
{
	public class ModuleEvent
	{
		[JsonProperty("Level")]
		[JsonConverter(typeof(StringEnumConverter))]
		public LogEventLevel Level { get; set; }

		[JsonProperty("Timestamp")]
		public DateTime Timestamp { get; set; }

		[JsonProperty("Message")]
		public string Message { get; set; }

		[JsonProperty("Rule")]
		public string Rule { get; set; }

		public ModuleEvent() { }

		/// <summary>
		/// Only the DateTime part of the offset is kept, so the offset itself is lost when the
		/// event is stored.
		/// </summary>
		public ModuleEvent(DateTimeOffset timestamp, LogEventLevel level, string message, string rule)
		{
			this.Timestamp = timestamp.DateTime;
			this.Level = level;
			this.Message = message;
			this.Rule = rule;
		}
	}
}
