/*
 * Abstract base for configuration rules that target one property, deciding through Matches whether
 * a given object version should have that property handled. Matches applies its checks in order:
 * the rule is enabled, the property resolves, the object has the property, at least one filter
 * matches, and no stop condition matches. An optional static default value is configured against
 * the chosen property.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    /// <summary>
    /// The editor labels each rule by its Property value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public abstract class PropertyBasedRule
    {
        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the rule is in use.")]
        public bool Enabled { get; set; } = true;

        [DataMember(Order = 2, Name = "Property")]
        [JsonConfEditor(IsRequired = true, Label = "Property", HelpText = "Property whose value will be calculated.")]
        [MFPropertyDef(Required = false)]
        public MFIdentifier Property { get; set; }

        [DataMember(Order = 3, Name = "DefaultValue")]
        [ValueSetter(Label = "Default value", HelpText = "Optional default value for property.",
            AllowedModes = new TypedValueSettingMode[] { TypedValueSettingMode.Clear, TypedValueSettingMode.Static },
            IsRequired = false,
            DefaultValue = null,
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }")]
        public TypedValueSetter DefaultValue { get; set; } = new TypedValueSetter()
        {
            Mode = TypedValueSettingMode.Clear
        };

        [DataMember(Order = 4, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Filter conditions", ChildName = "Filter condition", HelpText = "Optional filters that the object must match in order for property to be calculated. Multiple filters are combined with OR operator.")]
        public IEnumerable<Filter> FilterConditions { get; set; } = new List<Filter>();

        [DataMember(Order = 5, Name = "StopConditions")]
        [JsonConfEditor(Label = "Stop conditions", ChildName = "Stop condition", HelpText = "Optional stop conditions. When object matches stop conditions, property is no longer calculated. Multiple stop conditions are combined with OR operator.")]
        public IEnumerable<Filter> StopConditions { get; set; } = new List<Filter>();

        public bool Matches(ObjVerEx obj)
        {
            // A disabled rule never matches, whatever its conditions.
            if (!this.Enabled)
                return false;

            // An unset property, or one whose alias did not resolve to an ID, cannot be checked on
            // the object.
            if (this.Property == null || Property.IsIDAvailable == false)
                return false;

            if (!obj.HasProperty(Property))
                return false;

            // Filters combine with OR, and a null or empty list imposes no filter; a null entry or
            // one without search conditions counts as not matching, so with filters [null, A] the
            // object passes only if A matches.
            if (FilterConditions != null && FilterConditions.Any())
                if (!FilterConditions.Any(c => c != null && c.SearchConditions?.IsMatch(obj) == true))
                    return false;

            // Any single matching stop condition rejects the object, even when a filter matched.
            if (StopConditions != null && StopConditions.Any())
                if (StopConditions.Any(c => c != null && c.SearchConditions?.IsMatch(obj) == true))
                    return false;

            return true;
        }
    }
}
