/*
 * Holds one on/off switch for a macro parser as a serialized data contract member that the
 * configuration editor shows checked by default. Two settings compare equal, and hash alike, by
 * Enabled alone.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    [DataContract]
    public class ParserConfig : IEquatable<ParserConfig>
    {
        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true)]
        public bool Enabled { get; set; } = true;

        public override bool Equals(object obj)
        {
            return Equals(obj as ParserConfig);
        }

        public bool Equals(ParserConfig other)
        {
            // Comparing bool with bool? makes a null other yield false instead of throwing.
            return Enabled == other?.Enabled;
        }

        public override int GetHashCode()
        {
            return -1711725586 + Enabled.GetHashCode();
        }

        public static bool operator ==(ParserConfig left, ParserConfig right)
        {
            return EqualityComparer<ParserConfig>.Default.Equals(left, right);
        }

        public static bool operator !=(ParserConfig left, ParserConfig right)
        {
            return !(left == right);
        }
    }
}
