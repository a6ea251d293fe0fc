/*
 * Chooses the Windows event log ID for a Serilog event. A parsable EventId property wins;
 * otherwise the default given at construction is used.
 */
namespace Fenleno.ExtensionKit.VAF.Logging
{
    using Serilog.Events;
    using Serilog.Sinks.EventLog;
    using System.Linq;

    public class EventIdProvider
        : IEventIdProvider
    {
        public readonly ushort DefaultEventId;

        public EventIdProvider(ushort defaultEventId)
        {
            this.DefaultEventId = defaultEventId;
        }

        public ushort ComputeEventId(LogEvent logEvent)
        {
            if (logEvent?.Properties?.Keys?.Contains("EventId") != true)
            {
                return this.DefaultEventId;
            }
            else
            {
                // Any value that does not parse into the range 0 to 65535, such as -1 or 70000,
                // falls back to the default.
                var result = ushort.TryParse(logEvent.Properties["EventId"].ToString(), out var eventId);
                return result ? eventId : this.DefaultEventId;
            }
        }
    }
}
