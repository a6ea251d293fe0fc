/*
 * Picks the Windows event log id for a Serilog event: an "EventId" property that parses as a
 * ushort wins, otherwise the id given at construction is returned.
 */
using System.Linq;
using Serilog.Events;
using Serilog.Sinks.EventLog;

namespace Fenleno.ExtensionKit.Modules.Logging
{
    public class EventIdProvider : IEventIdProvider
    {
        public readonly ushort DefaultEventId; 
        
        public EventIdProvider(ushort defaultEventId)
        {
            DefaultEventId = defaultEventId;
        }
        
        public ushort ComputeEventId(LogEvent logEvent)
        {
            if (logEvent?.Properties != null && logEvent.Properties.Keys?.Contains("EventId") == true)
            {
                // The property value is rendered as text, so a value outside 0 to 65535 or
                // non-numeric text falls back to DefaultEventId.
                if (ushort.TryParse(logEvent.Properties["EventId"].ToString(), out var eventId))
                {
                    return eventId;
                }
            }

            return DefaultEventId;
        }
    }
}
