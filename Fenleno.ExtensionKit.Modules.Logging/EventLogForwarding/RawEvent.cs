using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.Logging.EventLogForwarding
{
    /// <summary>
    /// One log event. Properties and the string members start out null unless set.
    /// </summary>
    public class RawEvent
    {
        /// <summary>
        /// A timestamp representing when the event occured
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// An enum string reading "Information", "Warning", "Error", and sometimes (others)[https://docs.datalust.co/v1.0/docs/the-compact-log-format#level]
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// The log message. Valid message templates use {PropertyName} to highlight properties.
        /// </summary>
        public string MessageTemplate { get; set; }
        
        /// <summary>
        /// Independent values by which a log event can be filtered and searched
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }

        /// <summary>
        /// A text representation of an occured runtime exception.
        /// </summary>
        public string Exception { get; set; }
    }

    /// <summary>
    /// Wraps several events in one object under an Events array.
    /// </summary>
    public class RawEvents
    {
        public RawEvent[] Events { get; set; }
    }
}
