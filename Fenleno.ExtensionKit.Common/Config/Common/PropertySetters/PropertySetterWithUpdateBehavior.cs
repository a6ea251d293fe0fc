/*
 * Holds a property setter's settings for where its value comes from and when it may be written.
 * ValueFrom selects the value source. The static filters, dynamic filters, sort and exclude flag
 * are shown in the editor only when ValueFrom is Specify. AdditionalProperty and Update control
 * writing. ShouldPropertyBeUpdated combines these settings with the target object's current state
 * to decide whether an already computed value should be applied.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    public partial class PropertySetterWithUpdateBehavior : PropertySetter
    {
        private ValueFromExt valueFrom;
        private VaultSearchSort specifySearchSort;
        private IEnumerable<Filter> staticVaultSearchFilters;
        private IEnumerable<DynamicSearchConditions> dynamicVaultSearchFilters;
        private bool excludeSourceFromVaultSearchResults;
        private bool additionalProperty;
        private UpdateOptions update;

        /// <summary>
        /// Defaults to Source in the editor; choosing Specify reveals the search settings below.
        /// </summary>
        [DataMember(Order = 1, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFromExt.Source)]
        public ValueFromExt ValueFrom { get => this.valueFrom; set => this.valueFrom = value; }

        /// <summary>
        /// Filters in this list are combined with OR and conditions within one filter with AND, as
        /// the help text states.
        /// </summary>
        [DataMember(Order = 2, Name = "VaultSearchFilters")]
        [JsonConfEditor
        (
            IsRequired = false,
            ChildName = "Static search filter",
            Label = "Static search filters for Value from",
            HelpText = "Static vault search filters. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{" +
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}"
        )]
        public IEnumerable<Filter> StaticVaultSearchFilters { get => staticVaultSearchFilters; set => staticVaultSearchFilters = value; }

        /// <summary>
        /// Expressions in these filters are resolved against the trigger source, unlike the static
        /// filters above.
        /// </summary>
        [DataMember(Order = 3, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor
        (
            IsRequired = false,
            DefaultValue = null,
            ChildName = "Dynamic search filter",
            Label = "Dynamic search filters for Value from",
            HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied). " +
            "\nIf static search filters are not set, then it is mandatory to include target class condition in dynamic search filters.",
            Hidden = true,
            ShowWhen = ".parent{"+
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get => dynamicVaultSearchFilters; set => dynamicVaultSearchFilters = value; }

        [DataMember(Order = 4, Name = "SpecifySearchSort")]
        [JsonConfEditor
        (
            IsRequired = false,
            Label = "Search results sort",
            HelpText = "Sort search results.",
            Hidden = true,
            ShowWhen = ".parent{" +
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}"
        )]
        public VaultSearchSort SpecifySearchSort { get => specifySearchSort; set => specifySearchSort = value; }

        /// <summary>
        /// Only relevant to Specify searches; false in the editor by default, so the source object
        /// can appear in its own search results.
        /// </summary>
        [DataMember(Order = 5, Name = "ExcludeSourceFromVaultSearchResults")]
        [JsonConfEditor
        (
            IsRequired = false,
            DefaultValue = false,
            Label = "Exclude source from search results",
            HelpText = "Whether to exclude source object from vault search results.",
            Hidden = true,
            ShowWhen = ".parent{" +
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}"
        )]
        public bool ExcludeSourceFromVaultSearchResults { get => excludeSourceFromVaultSearchResults; set => excludeSourceFromVaultSearchResults = value; }

        /// <summary>
        /// The high Order values keep these two general settings after the Value-from settings in
        /// serialized output and the editor.
        /// </summary>
        [DataMember(Order = 100, Name = "Additional")]
        [JsonConfEditor
        (
            Label = "Add as additional property",
            IsRequired = false,
            DefaultValue = false,
            HelpText = "Whether to add property to object as additional property when it does not exist on target."
        )]
        public bool AdditionalProperty { get => additionalProperty; set => additionalProperty = value; }

        /// <summary>
        /// ShouldPropertyBeUpdated reads this; OnlyWhenSourceNotEmpty is checked against the new
        /// value and OnlyWhenTargetEmpty against the target's existing value.
        /// </summary>
        [DataMember(Order = 101, Name = "Update")]
        [JsonConfEditor
        (
            Label = "Update option", 
            HelpText = "Additional conditions for determining when property value will be updated. " +
            "\n1. Always." +
            "\n2. Only when target is empty (do not override)." +
            "\n3. Only when source value is not empty (do not update with empty value).", 
            IsRequired = false, 
            DefaultValue = UpdateOptions.Always
        )]
        public UpdateOptions Update { get => update; set => update = value; }

        /// <summary>
        /// obj is the target being written and newPropVal the value computed for it. The checks run
        /// in order and the first failing one returns false. Example: with Update =
        /// OnlyWhenTargetEmpty, a target already holding a value returns false at the target-empty
        /// check, whatever newPropVal is.
        /// </summary>
        public bool ShouldPropertyBeUpdated(ObjVerEx obj, PropertyValue newPropVal)
        {
            // Without a target or a resolved property ID, none of the later lookups can run.
            if (obj == null || this.Property == null || !this.Property.IsIDAvailable)
                return false;

            // A null or empty new value counts as empty, so nothing is written under this option.
            if (this.Update == UpdateOptions.OnlyWhenSourceNotEmpty)
                if(newPropVal == null || newPropVal.IsEmpty())
                    return false;
            
            // When AdditionalProperty is false, a property that neither the object nor its class
            // has is never added.
            if (!AdditionalProperty)
                if (!this.Property.ExistsOnObjectOrClass(obj))
                    return false;

            // A property missing from the object is treated as an empty PropertyValue, so the
            // empty-target check below passes for it.
            var existingProp = obj.GetProperty(Property) ?? new PropertyValue();
            if (this.Update == UpdateOptions.OnlyWhenTargetEmpty &&
                !existingProp.IsEmpty())
                return false;
            
            // Returns true only when the existing value or the new value holds a non-null
            // TypedValue; when both are null, writing would change nothing and false is returned.
            if (existingProp.Value != null || 
                (newPropVal != null && 
                newPropVal.Value != null))
                return true;

            return false;
        }
    }
}
