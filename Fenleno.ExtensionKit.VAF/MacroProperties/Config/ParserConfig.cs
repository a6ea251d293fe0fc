/*
 * Holds a single Enabled switch for an expression parser, defaulting to true both in code and in
 * the configuration editor, with equality and hashing based only on that flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Newtonsoft.Json.Schema;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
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
            // A null other yields false; otherwise the two Enabled flags decide.
            return other != null &&
                   Enabled == other?.Enabled;
        }

        public override int GetHashCode()
        {
            // A fixed seed plus the flag's hash, so each of the two flag values maps to one hash
            // and equal instances always share it.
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
