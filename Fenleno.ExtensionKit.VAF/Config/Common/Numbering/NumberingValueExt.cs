using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Versioning;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Base class for extended numbering values with value type selection.
    /// </summary>
    public abstract class NumberingValueExt : NumberingValue
    {
    }

    /// <summary>
    /// Generic implementation of NumberingValueExt.
    /// Implements value type selection property.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public abstract class NumberingValueExt<T>: NumberingValueExt
    {
        /// <summary>
        /// Selected value type
        /// </summary>
        [DataMember(Order = 0, Name = "ValueType")]
        [JsonConfEditor(IsRequired = false, Label = "Value type", HelpText = "Value type.")]
        public NewNumberingValueType? Type
        {
            // A null value here means the type was never chosen, and CalculateVersionNumber throws
            // in that case.
            get => type;
            set => type = value;
        }

        /// <summary>
        /// Abstract MEthod for calculation static value. Do not use in inherited classes implementing method
        /// CalculateVersionNumber.
        /// </summary>
        /// <returns>Calculated static version.</returns>
        protected abstract INumbering CalculateStaticVersion();

        /// <summary>
        /// Abstract property for setting and getting value in inherited classes.
        /// </summary>
        public abstract T StaticValue { get; set; }

        /// <summary>
        /// This field hides the base class's groupBy field, so the override below stores the
        /// groupings separately from the base class.
        /// </summary>
        private NewNumberingValueType? type;
        private IEnumerable<Grouping> groupBy;

        /// <summary>
        /// Group by properties for value calculations. Final value calculation is done per group according to specified type.
        /// </summary>
        [DataMember(Order = 9, Name = "GroupBy")]
        [JsonConfEditor(IsRequired = false, ChildName = "Grouping", Label = "Grouping", 
            HelpText = "Group by conditions for numbering.", Hidden = true,
            ShowWhen = ".parent{ ._children{.key == 'ValueType' && .value == 'Numbered' } }")]
        public override IEnumerable<Grouping> GroupBy
        {
            get => groupBy;
            set => groupBy = value;
        }

        /// <summary>
        /// Method for calculation next value for numbering.
        /// Overrides are implemented in each inherited class for numbering value.
        /// Static for static value set in configuration, Next for other types of versioning.
        /// </summary>
        /// <param name="curr"></param>
        /// <param name="prop"></param>
        /// <returns>calculated result value according to defined value type</returns>
        public override INumbering CalculateVersionNumber(INumbering curr, MFIdentifier prop)
        {
            // A missing value type is a configuration error and fails here, before anything is
            // calculated.
            var nvType = Type ?? throw new ArgumentOutOfRangeException(nameof(Type), "Numbering value type not set in configuration.");
            switch (nvType)
            {
                // A static value ignores the current number and the property, so the groupings
                // play no part in the result.
                case NewNumberingValueType.Static:
                    return CalculateStaticVersion();
                // Only a numbered type falls through to the derived class's next-value
                // calculation, which is why groupings are only shown for this type.
                case NewNumberingValueType.Numbered:
                    return CalculateNextVersion(curr, prop);
                default:
                    // This catches values outside the enum, such as a number stored in the
                    // configuration that matches no member.
                    throw new ArgumentOutOfRangeException(nameof(Type), "Invalid value of numbering value type set in configuration.");
            }
        }
    }
}
