/*
 * Extends a property setter with where its value comes from: the source, multi-level references,
 * or a vault search with static and dynamic filters, a sort and a source exclusion flag. It also
 * adds rules for whether the value is written at all. ShouldPropertyBeUpdated makes that decision,
 * taking the target object and the candidate value and returning false to skip the write. Its
 * checks run in a fixed order, so the version comment property bypasses the existence and
 * target-empty checks but not the source-empty check.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    public class PropertySetterWithUpdateBehaviorExt : PropertySetter
    {
        /// <summary>
        /// Drives editor visibility. Reference shows MultiLevelReferences, while Specify shows the
        /// static and dynamic search filters, the sort and the exclusion flag.
        /// </summary>
        [DataMember(Order = 2, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFromExt.Source)]
        public ValueFromExt ValueFrom { get; set; }

        [DataMember(Order = 3, Name = "MultiLevelReferences")]
        [JsonConfEditor(IsRequired = false, Hidden = true, Label = "Multi-level References", ChildName = "Multi-level Reference", HelpText = "Setup multi-level reference connections between objects for finding targets. Objects can be filtered on each level and they can be connected directly or indirectly.", ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Reference' }}")]
        public IEnumerable<TargetObjectMultiLevelExt> MultiLevelReferences { get; set; }

        [DataMember(Order = 3, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Static search filter", Label = "Static search filters for Value from", HelpText = "Static vault search filters. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; }

        [DataMember(Order = 4, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter", Label = "Dynamic search filters for Value from", HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied). \nIf static search filters are not set, then it is mandatory to include target class condition in dynamic search filters.", Hidden = true, ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get; set; }

        [DataMember(Order = 5, Name = "SpecifySearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.", Hidden = true, ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public VaultSearchSort SpecifySearchSort { get; set; }

        [DataMember(Order = 6, Name = "ExcludeSourceFromVaultSearchResults")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results", HelpText = "Whether to exclude source object from vault search results.", Hidden = true, ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }

        /// <summary>
        /// When false, ShouldPropertyBeUpdated rejects any property that
        /// MFilesHelpers.ExistsOnObjectOrClass does not find on the object or its class.
        /// </summary>
        [DataMember(Order = 100, Name = "Additional")]
        [JsonConfEditor(Label = "Add as additional property", IsRequired = false, DefaultValue = false, HelpText= "Whether to add property to object as additional property when it does not exist on target.")]
        public bool AdditionalProperty { get; set; }

        /// <summary>
        /// Read by ShouldPropertyBeUpdated. OnlyWhenSourceNotEmpty is tested before the version
        /// comment shortcut, and OnlyWhenTargetEmpty after it. Always passes both tests.
        /// </summary>
        [DataMember(Order = 101, Name = "Update")]
        [JsonConfEditor(Label = "Update option", HelpText = "Additional conditions for determining when property value will be updated. \n1. Always.\n2. Only when target is empty (do not override).\n3. Only when source value is not empty (do not update with empty value).", IsRequired = false, DefaultValue = UpdateOptions.Always)]
        public UpdateOptions Update { get; set; }

        public bool ShouldPropertyBeUpdated(MFiles.VAF.Common.ObjVerEx obj, PropertyValue newPropVal)
        {
            // With no object, or a property identifier without a resolved ID, there is nothing to
            // set, so the write is skipped.
            if (obj == null || Property == null || !Property.IsIDAvailable)
            {
                return false;
            }

            // This runs before the version comment shortcut, so an empty candidate is rejected
            // even for the version comment.
            if (Update == UpdateOptions.OnlyWhenSourceNotEmpty && (newPropVal == null || newPropVal.IsEmpty()))
            {
                return false;
            }

            // The version comment returns true at once and skips the existence check, the
            // target-empty check and the both-null check.
            if (Property.ID == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionComment)
            {
                return true;
            }

            if (!AdditionalProperty && !MFilesHelpers.ExistsOnObjectOrClass(Property, obj))
            {
                return false;
            }
            
            // A property missing from the object becomes an empty PropertyValue, so the checks
            // below need no null handling.
            var objValue = obj.GetProperty(Property) ?? new PropertyValue();

            // OnlyWhenTargetEmpty keeps any existing value. For example, a target already holding
            // text returns false here.
            if (Update == UpdateOptions.OnlyWhenTargetEmpty && !objValue.IsEmpty())
            {
                return false;
            }

            // Returns false only when both Value members are null. A non-null but empty TypedValue
            // on either side still leads to true.
            if (objValue.Value == null && newPropVal?.Value == null)
            {
                return false;
            }

            return true;
        }
    }
}
