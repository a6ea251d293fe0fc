using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.AutoNumbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Rules
{
    /// <summary>
    /// Property based rule type - calculate property value on specified property using auto numbering configuration.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class AutoNumberingPropertyRule : PropertyBasedRule
    {
        #region Configuration properties

        /// <summary>
        /// Property to calculate.
        /// </summary>
        [DataMember(Order = 4, Name = "Property")]
        [JsonConfEditor(IsRequired = false, Label = "Property", Hidden = true)]
        [MFPropertyDef(AllowEmpty = true)]
        public override MFIdentifier Property
        {
            get
            {
                // The target property lives inside the numbering configuration, so a null Value
                // means no property and the rule yields no search conditions.
                return Value?.Property;
            }
        }

        /// <summary>
        /// Filter conditions that determine if this rule will be processed. The rule will be processed if the object matches any of
        /// the conditions.
        /// </summary>
        [DataMember(Order = 5, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Filter conditions", ChildName = "Filter condition", HelpText = "Optional filters that the object must match in order for property value to be set. Multiple filters are combined with OR operator.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override IEnumerable<Filter> FilterConditions { get; set; } = new List<Filter>();

        /// <summary>
        /// Filter conditions that will stop rule execution. The rule will not be processed if the object matches any of the stop conditions.
        /// Stop conditions overwrite filter conditions.
        /// </summary>
        [DataMember(Order = 6, Name = "StopConditions")]
        [JsonConfEditor(Label = "Stop conditions", ChildName = "Stop condition", HelpText = "Optional stop conditions. When object matches stop conditions, property value will not be calculated. Multiple stop conditions are combined with OR operator.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override IEnumerable<Filter> StopConditions { get; set; } = new List<Filter>();

        /// <summary>
        /// Auto numbering configuration.
        /// </summary>
        [DataMember(Order = 7, Name = "Value")]
        [JsonConfEditor(IsRequired = false, Label = "Numbering value", HelpText = "Numbering value.")]
        public AutoNumberingConfig Value { get; set; } = new AutoNumberingConfig();
        #endregion Configuration properties

        /// <summary>
        /// Narrows each base search to objects whose target property is still empty, so numbers
        /// already assigned are never overwritten. If the base returns null, the result is null
        /// too.
        /// </summary>
        public override IEnumerable<MFSearchBuilder> GetSearchConditions(Vault vault)
        {
            // Builders for which no empty condition could be added are dropped, so a missing vault
            // or property yields an empty sequence.
            return base.GetSearchConditions(vault)?
                .Select(b => PropertyEmpty(b, Property, vault))
                .Where(p => p != null);
        }

        /// <summary>
        /// Adds the condition to check the property has empty value to the specified search builder.
        /// </summary>
        /// <param name="builder">Search builder.</param>
        /// <param name="property">Empty property.</param>
        /// <param name="vault">Vault.</param>
        /// <returns>Search builder instance with condition added.</returns>
        public MFSearchBuilder PropertyEmpty(MFSearchBuilder builder, MFIdentifier property, Vault vault)
        {
            // Returns null instead of throwing so the caller can filter out unusable builders;
            // builder itself is not null-checked.
            if (vault == null || property == null)
            {
                return null;
            }
            // The identifier may be given by alias or GUID; it is resolved to a numeric ID because
            // the search condition needs one.
            var propertyDefID = vault.ResolveID(typeof(PropertyDef), property);
            var value = Fenleno.VAF.Helpers.Extensions.PropertyValue.PropertyValueCreation.CreateEmptyPropertyValue(propertyDefID, vault);
            // Equality with a typed empty value of the property's own data type is what matches
            // "no value"; the builder is changed in place and then returned.
            builder.Conditions.AddPropertyCondition(propertyDefID, MFConditionType.MFConditionTypeEqual, value.TypedValue);
            return builder;
        }
    }
}
