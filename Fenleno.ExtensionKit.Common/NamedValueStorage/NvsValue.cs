using System;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage
{
    /// <summary>
    /// Base for stored values that carry an optional UTC timestamp.
    /// </summary>
    public class NvsValue
    {
        private DateTime? timestampUtc;

        /// <summary>
        /// UTC timestamp of the value if known, otherwise <c>null</c>.
        /// </summary>
        public DateTime? TimestampUtc { get => this.timestampUtc; set => this.timestampUtc = value; }

        protected NvsValue()
        {
        }

        /// <summary>
        /// The timestamp is stored exactly as given; no conversion to UTC is done.
        /// </summary>
        protected NvsValue(DateTime? timestamp)
        {
            this.timestampUtc = timestamp;
        }
    }
}
