using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Integer counterpart of SemanticNumberingValueExt, offering either a static value or an
    /// incremented one.
    /// </summary>
    [DataContract]
    [JsonConfEditor
    (
         NameMember = "NumberingType"
    )]
    public class SimpleNumberingValueExt : NumberingValueExt<int>
    {
        /// <summary>
        /// Used as the starting value for both StaticValue and DefaultValue.
        /// </summary>
        public const int Default = 1;

        private int _staticValue = Default;

        /// <summary>
        /// Default static value.
        /// </summary>
        [DataMember(Order = 2, Name = "StaticValue")]
        [JsonConfIntegerEditor
        (
            Label = "Static value",
            IsRequired = false,
            DefaultValue = Default,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ValueType' && .value == 'Static' }}"
        )]
        public override int StaticValue
        {
            get => _staticValue;
            set => _staticValue = value;
        }

        private int _defaultValue = Default;

        /// <summary>
        /// Default value used when values is not set.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultValue")]
        [JsonConfIntegerEditor
        (
            Label = "Default value",
            HelpText = "Default value to use when version is not set.",
            IsRequired = false,
            DefaultValue = Default,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public int DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }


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
            DefaultValue = 1,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public override int ValueIncrement
        {
            get => _valueIncrement;
            set => _valueIncrement = value;
        }

        [IgnoreDataMember]
        public int Increment => ValueIncrement;

        /// <summary>
        /// Calculates static version based on configuration values.
        /// </summary>
        /// <returns>Returns calculated version.</returns>
        protected override INumbering CalculateStaticVersion()
        {
            // Unlike the semantic variant, this never returns null, because an int static value
            // always exists.
            return new SimpleNumbering(StaticValue);
        }

        /// <summary>
        /// Calculates next version.
        /// </summary>
        /// <param name="curr">Numbering value whose value will be used as previous number.</param>
        /// <param name="prop">Identifier of object's property whose value we are setting.</param>
        /// <returns>Returns next version.</returns>
        protected override INumbering CalculateNextVersion(INumbering curr, MFIdentifier prop)
        {
            // curr is changed in place, since version is the same reference.
            var version = curr as SimpleNumbering;

            if (curr is SimpleNumbering)
            {
                version.Increment(Increment.ToString());
            }

            // A missing or non-simple curr gives DefaultValue without incrementing it.
            if (version == null)
            {
                version = new SimpleNumbering(DefaultValue);
            }

            return version;
        }
    }
}
