using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Integer numbering configuration without the static option: the next value is the current one
    /// plus ValueIncrement, or DefaultValue when there is none.
    /// </summary>
    [DataContract]
    public class SimpleNumberingValue : NumberingValue
    {
        public const int Default = 1;


        /// <summary>
        /// Default value used when values is not set.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultValue")]
        [JsonConfIntegerEditor
        (
            Label = "Default value",
            HelpText = "Default value to use when version is not set.",
            IsRequired = false,
            DefaultValue = Default
        )]
        public int DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }

        private int _defaultValue = Default;

        /// <summary>
        /// Gets or sets value increment that will be used when calculating next value.
        /// </summary>
        private int _valueIncrement = 1;

        [DataMember(Order = 3, Name = "ValueIncrement")]
        [JsonConfIntegerEditor
        (
            Label = "Increment value",
            HelpText = "Increment that will be used when calculating next value.",
            IsRequired = false,
            DefaultValue = 1
        )]
        public override int ValueIncrement
        {
            get => _valueIncrement;
            set => _valueIncrement = value;
        }

        /// <summary>
        /// Passed to SimpleNumbering.Increment as a string, matching the string form the semantic
        /// variant uses.
        /// </summary>
        [IgnoreDataMember]
        public int Increment => ValueIncrement;

        // Calculates next version simple: when exists, increment old version else use default value
        protected override INumbering CalculateNextVersion(INumbering curr, MFIdentifier prop)
        {
            // The cast yields the same object, so the increment changes the returned version and
            // curr itself.
            var version = curr as SimpleNumbering;

            if (curr is SimpleNumbering)
            {
                version.Increment(Increment.ToString());
            }

            // With no current SimpleNumbering, DefaultValue is returned as is, without adding the
            // increment. For example, default 1 gives 1, not 2.
            if (version == null)
            {
                version = new SimpleNumbering(DefaultValue);
            }

            return version;
        }
    }
}
