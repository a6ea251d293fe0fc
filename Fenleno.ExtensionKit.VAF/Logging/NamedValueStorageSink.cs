/*
 * Serilog sink that keeps the newest events for each module in the vault's named value storage.
 * Only events at Information or above that carry a non-blank ModuleKey property are stored. Each
 * event triggers a full read, append, trim and rewrite of that module's list.
 */
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.Logging
{
	public class NamedValueStorageSink : ILogEventSink
	{
		private readonly IFormatProvider formatProvider;
		private readonly Vault vault;
		private readonly int numberOfEventsToKeep;

		public NamedValueStorageSink(Vault vault, IFormatProvider formatProvider, int numberOfEventsToKeep = 10)
		{
			this.formatProvider = formatProvider;
			this.vault = vault;
			this.numberOfEventsToKeep = numberOfEventsToKeep;
		}

		public void Emit(LogEvent logEvent)
		{
			if (logEvent is null || logEvent.Level < Serilog.Events.LogEventLevel.Information)
				return;
			if (logEvent.Properties is null || !logEvent.Properties.TryGetValue("ModuleKey", out var value) || value is null)
				return;

			// Scalar property values render with surrounding quotes, so these are trimmed off.
			string moduleKey = value?.ToString().Trim('"');
			if (string.IsNullOrWhiteSpace(moduleKey))
				return;
			string renderedEvent = logEvent?.RenderLogMessage(this.formatProvider);

			if (string.IsNullOrWhiteSpace(renderedEvent))
				return;

			// A ModuleKey of "Workflow", for example, is stored under "WorkflowEvents".
			string nvsName = $"{moduleKey}Events";
			List<ModuleEvent> events = vault.GetEventsFromNVS(nvsName) ?? new List<ModuleEvent>();

			logEvent.Properties.TryGetValue("Rule", out var rule);
			events.Add(new ModuleEvent(logEvent.Timestamp, logEvent.Level, renderedEvent, rule?.ToString().Trim('"') ?? ""));
			// The list is sorted newest first and cut to the limit. With the default of 10, an
			// 11th event drops the oldest one, and the list is saved newest first.
			IEnumerable<ModuleEvent> newEvents = events.OrderByDescending(ev => ev?.Timestamp).Take(this.numberOfEventsToKeep);

			this.vault.SetValueToNVS(nvsName, JsonConvert.SerializeObject(newEvents, Newtonsoft.Json.Formatting.Indented));
		}
	}
}
