/*
 * Holds one logging destination setting, an on/off switch that is serialized as "Enabled" and
 * shown in the configuration editor; equality looks only at that switch, so any two sinks are
 * equal when both are on or both are off.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.Logging
{

    [DataContract]
    public class Sink : IEquatable<Sink>
    {
        /// <summary>
        /// New instances start enabled.
        /// </summary>
        private bool enabled = true;

        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to specified destination.")]
        public virtual bool Enabled { get => enabled; set => enabled = value; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Sink);
        }

        public bool Equals(Sink other)
        {
            return other != null &&
                   Enabled == other.Enabled;
        }

        public override int GetHashCode()
        {
            // A fixed seed is combined with Enabled alone, which matches Equals comparing only
            // that property.
            return -1711725586 + Enabled.GetHashCode();
        }

        public static bool operator ==(Sink left, Sink right)
        {
            // The default comparer treats two nulls as equal and one null as unequal, and
            // otherwise calls Equals(Sink).
            return EqualityComparer<Sink>.Default.Equals(left, right);
        }

        public static bool operator !=(Sink left, Sink right)
        {
            return !(left == right);
        }
    }
}
