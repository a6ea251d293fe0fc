/*
 * Defines one auto-numbering rule. The target property comes from the numbering settings in Value.
 * The rule adds optional filter and stop conditions that appear only in advanced mode. When it
 * builds searches, it takes the base class's search builders and adds a condition to each one, so
 * that only objects whose target property equals an empty value are found. Rules with no vault or
 * no resolvable property produce no searches.
 */
namespace Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using MFiles.VAF.Common;
    using MFiles.VAF.Configuration;
    using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using Fenleno.ExtensionKit.Common.Config.Common.Rules;
    using Fenleno.VAF.Helpers.Extensions.PropertyValue;

    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class AutoNumberingPropertyRule : PropertyBasedRule
    {
        /// <summary>
        /// The backing lists start empty, so the condition getters return an empty sequence rather
        /// than null unless a setter assigns null.
        /// </summary>
        private IEnumerable<Filter> _filterConditions = new List<Filter>();
        private IEnumerable<Filter> _stopConditions = new List<Filter>();
        private AutoNumberingConfig _value = new AutoNumberingConfig();

        [DataMember(Order = 4, Name = "Property")]
        [MFPropertyDefAttribute(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Property", Hidden = true)]
        public override MFIdentifier Property
        {
            get
            {
                // The property is read-only here and always follows Value. With no Value it
                // returns null, which later makes PropertyEmpty drop every search builder.
                if (Value == null) return null;

                return Value.Property;
            }
        }

        /// <summary>
        /// Optional filters that the object must match in order for rule to apply.
        /// </summary>
        [DataMember(Order = 5, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Filter conditions", ChildName = "Filter condition",
            HelpText = "Optional filters that the object must match in order for property value to be set. Multiple filters are combined with OR operator.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override IEnumerable<Filter> FilterConditions
        {
            get { return _filterConditions; }
            set { _filterConditions = value; }
        }

        [DataMember(Order = 6, Name = "StopConditions")]
        [JsonConfEditor(Label = "Stop conditions", ChildName = "Stop condition",
            HelpText = "Optional stop conditions. When object matches stop conditions, property value will not be calculated. Multiple stop conditions are combined with OR operator.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override IEnumerable<Filter> StopConditions
        {
            get { return _stopConditions; }
            set { _stopConditions = value; }
        }

        [DataMember(Order = 7, Name = "Value")]
        [JsonConfEditor(IsRequired = false, Label = "Numbering value", HelpText = "Numbering value.")]
        public AutoNumberingConfig Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override IEnumerable<MFSearchBuilder> GetSearchConditions(Vault vault)
        {
            // A null from the base class is passed on unchanged instead of being turned into an
            // empty sequence.
            var emptySearchConditions = base.GetSearchConditions(vault);
            if (emptySearchConditions == null) return null;

            // Select is deferred, so PropertyEmpty runs only when the result is enumerated. It
            // edits the base builders in place, and builders that come back null are filtered out.
            return emptySearchConditions
                .Select(b => PropertyEmpty(b, Property, vault))
                .Where(p => p != null);
        }

        public MFSearchBuilder PropertyEmpty(MFSearchBuilder builder, MFIdentifier property, Vault vault)
        {
            if (vault == null) return null;

            if (property == null) return null;

            // Turns the configured identifier into the numeric property definition ID that the
            // search condition needs.
            var propertyDefId = vault.ResolveID(typeof(PropertyDef), property);

            // The helper's empty property value supplies the typed value to compare against,
            // matched to that property definition.
            var typedValue = PropertyValueCreation.CreateEmptyPropertyValue(propertyDefId, vault).TypedValue;

            // The equality condition is added to the caller's builder itself, so the same instance
            // is returned with the extra condition.
            builder.Conditions.AddPropertyCondition(
                propertyDefId,
                MFConditionType.MFConditionTypeEqual,
                typedValue);

            return builder;
        }
    }
}
