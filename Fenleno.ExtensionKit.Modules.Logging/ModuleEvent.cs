/*
 * Represents one module log event with level, time, message, rule and task identifier, serialized
 * to JSON under fixed property names. Equality, hashing and the operators all use the same five
 * fields, so equal events hash alike.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog.Events;

namespace Fenleno.ExtensionKit.Modules.Logging
{
    public sealed class ModuleEvent : IEquatable<ModuleEvent>
    {
        /// <summary>
        /// Written and read as the enum name, not its number.
        /// </summary>
        [JsonProperty("Level")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LogEventLevel Level { get; set; }
        [JsonProperty("Timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }
        [JsonProperty("Rule")]
        public string Rule { get; set; }
        [JsonProperty("TaskID")]
        public string TaskID { get; set; }

        public ModuleEvent()
        {
        }

        public ModuleEvent(DateTimeOffset timestamp, LogEventLevel level, string message, string rule, string taskID)
        {
            // The offset is dropped; only the clock time is kept, with Kind Unspecified.
            Timestamp = timestamp.DateTime;
            Level = level;
            Message = message;
            Rule = rule;
            TaskID = taskID;
        }

        public bool Equals(ModuleEvent other)
        {
            if (ReferenceEquals(other, null))
                return false;

            // DateTime.Equals compares ticks only, ignoring Kind; strings compare by value.
            return ReferenceEquals(this, other) ||
                   Level == other.Level
                   && Timestamp.Equals(other.Timestamp)
                   && Message == other.Message
                   && Rule == other.Rule
                   && TaskID == other.TaskID;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The class is sealed, so this only rejects objects of other types.
            if (obj.GetType() != GetType())
                return false;

            return Equals((ModuleEvent)obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the multiply-by-397 and XOR steps wraps instead of throwing; null
            // strings add 0.
            unchecked
            {
                var hashCode = (int)Level;
                hashCode = (hashCode * 397) ^ Timestamp.GetHashCode();
                hashCode = (hashCode * 397) ^ (Message != null ? Message.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Rule != null ? Rule.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TaskID != null ? TaskID.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(ModuleEvent left, ModuleEvent right)
        {
            // Object.Equals treats two nulls as equal and one null as unequal, and otherwise calls
            // Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(ModuleEvent left, ModuleEvent right)
        {
            return !Equals(left, right);
        }
    }
}
