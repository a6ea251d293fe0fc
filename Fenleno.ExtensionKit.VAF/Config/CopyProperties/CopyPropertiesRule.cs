/*
 * Defines the JSON-editable configuration for copying property values between vault objects. A
 * Configuration holds rule groups. A TargetObject describes how targets are located and which
 * property setters are applied to them. Targets are found either through a lookup property, with a
 * reference direction and optional filter conditions, or through one or more searches. The
 * editor's HideWhen/ShowWhen expressions show only the fields that belong to the selected
 * FindTargets mode. MatchesFilterConditions applies the filter conditions only in the ViaProperty
 * mode, and PropertyMapping serializes its target and value under the keys Target and Value.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Config;
using System.Collections.Generic;
using Fenleno.VAF.Helpers.Config.Rules;
using System.Linq;
using static Fenleno.ExtensionKit.VAF.Config.Common.Modules.TriggerBasedModuleConfig;
using MFaaP = MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Core;
using Fenleno.VAF.Helpers.Config.Enums;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;
using System.ComponentModel;
using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Fenleno.VAF.Helpers.Utility.Services;

namespace Fenleno.ExtensionKit.VAF.Config.CopyProperties
{
    /// <summary>
    /// PropertySetter whose two overrides add only serialization names and editor metadata, and
    /// keep their values in the two private fields.
    /// </summary>
    [DataContract]
    public class PropertyMapping : PropertySetter
    {
        private MFIdentifier PropertyValue_Property = default(MFIdentifier);

        /// <summary>
        /// Sealed, so classes deriving from PropertyMapping can't override Property again and keep
        /// it serialized under the key Target, which the Value member's PropertyDefReferencePath
        /// depends on.
        /// </summary>
        [DataMember(Order = 1, Name = "Target")]
        [JsonConfEditor(
           Label = "Target Property",
           HelpText = "Property to set on target."
           )]
        [MFPropertyDef]
        public sealed override MFIdentifier Property
        {
            get { return this.PropertyValue_Property; }
            set { this.PropertyValue_Property = value; }
        }

        private TypedValueSetter PropertyValue_Value = default(TypedValueSetter);

        /// <summary>
        /// PropertyDefReferencePath points at the sibling 'Target' key, under which this class
        /// serializes its target; the editor looks the property definition up through that path.
        /// </summary>
        [DataMember(Order = 2, Name = "Value")]
        [JsonConfEditor(
           Label = "Property Value",
           HelpText = "Property value to set on target. Placeholders in dynamic expression will be resolved against source object."
           )]
        [ValueSetter(
            AllowedModes = new TypedValueSettingMode[] { TypedValueSettingMode.MetadataCardPropertyValue, TypedValueSettingMode.Overridden, TypedValueSettingMode.AssociatedProperty },
            IsRequired = true,
            PropertyDefReferencePath = ".parent._children{.key == 'Target' }",
            Options = "{ \"childOptions\":{ \"environment\": \"objectCreator_DefaultAndRules\" } }"
        )]
        public override TypedValueSetter Value
        {
            get { return this.PropertyValue_Value; }
            set { this.PropertyValue_Value = value; }
        }
    }

    /// <summary>
    /// In the editor, Reference, ReferenceDirection and FilterConditions are hidden when
    /// FindTargets is ViaSearch, and SearchFilters starts hidden and appears only for ViaSearch. As
    /// a result, one way of locating targets is offered at a time.
    /// </summary>
    [DataContract]
    public class TargetObject
    {
        private FindTargetsType PropertyValue_FindTargets = default(FindTargetsType);

        /// <summary>
        /// The editor preselects ViaProperty. MatchesFilterConditions also reads this value to
        /// decide whether FilterConditions are evaluated at all.
        /// </summary>
        [DataMember(Order = 0, Name = "FindTargets")]
        [JsonConfEditor(
           IsRequired = false,
           DefaultValue = FindTargetsType.ViaProperty,
           Label = "Find targets",
           HelpText = "Specify how to find targets: via property reference or vault search."
           )]
        public FindTargetsType FindTargets
        {
            get { return this.PropertyValue_FindTargets; }
            set { this.PropertyValue_FindTargets = value; }
        }

        private MFIdentifier PropertyValue_Property = default(MFIdentifier);
        /// <summary>
        /// Only lookup and multi-select lookup property definitions can be picked, and an empty
        /// selection is accepted.
        /// </summary>
        [DataMember(Order = 1, Name = "Reference")]
        [JsonConfEditor(
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Property that acts as a reference between source and target objects."
        )]
        [MFPropertyDef(
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup },
            Required = false,
            AllowEmpty = true
        )]
        public MFIdentifier PropertyDef
        {
            get { return this.PropertyValue_Property; }
            set { this.PropertyValue_Property = value; }
        }

        /// <summary>
        /// Direction of the copy.
        /// </summary>
        private CopyDirection PropertyValue_Direction = default(CopyDirection);
        [DataMember(Order = 2, Name = "ReferenceDirection")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = CopyDirection.Direct,
            Label = "Reference Direction",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Type of reference between source and target objects. Direct is when source object references target objects, indirect is when target objects reference the source object."
        )]
        public CopyDirection Direction
        {
            get { return this.PropertyValue_Direction; }
            set { this.PropertyValue_Direction = value; }
        }

        /// <summary>
        /// Conditions which must be matched by the source object.
        /// </summary>
        private SearchConditionsJA PropertyValue_FilterConditions = default(SearchConditionsJA);
        /// <summary>
        /// Evaluated by MatchesFilterConditions, and only when FindTargets is ViaProperty. A null
        /// or empty set lets every object through.
        /// </summary>
        [DataMember(Order = 3, Name = "FilterConditions")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = null,
            Label = "Filter Conditions",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Optional search conditions used to find the targets."
        )]
        public SearchConditionsJA FilterConditions
        {
            get { return this.PropertyValue_FilterConditions; }
            set { this.PropertyValue_FilterConditions = value; }
        }

        /// <summary>
        /// Search filters used to find targets.
        /// </summary>
        private IEnumerable<Search> PropertyValue_Search = default(IEnumerable<Search>);

        /// <summary>
        /// Has no initializer, so it stays null until it is set or deserialized, and readers must
        /// allow for a missing list.
        /// </summary>
        [DataMember(Order = 4, Name = "SearchFilters")]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Search",
            Label = "Target search",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Search filters used to find targets. Multiple searches are combined with OR operator. Multiple conditions inside search filter are combined with AND operator."
        )]
        public virtual IEnumerable<Search> Search
        {
            get { return this.PropertyValue_Search; }
            set { this.PropertyValue_Search = value; }
        }



        /// <summary>
        /// Starts as an empty list rather than null, unlike Search, so enumerating Mappings on a
        /// freshly constructed instance needs no null check.
        /// </summary>
        private IEnumerable<PropertySetterWithUpdateBehavior> PropertyValue_Mappings = new List<PropertySetterWithUpdateBehavior>();
        [DataMember(Order = 11, Name = "Properties")]
        [JsonConfEditor(
            ChildName = "Property setter",
            HelpText = "Properties to copy."
        )]
        public IEnumerable<PropertySetterWithUpdateBehavior> Mappings
        {
            get { return this.PropertyValue_Mappings; }
            set { this.PropertyValue_Mappings = value; }
        }

        /// <summary>
        /// Returns true for any FindTargets value other than ViaProperty, and also for ViaProperty
        /// when FilterConditions is null or empty. Otherwise it returns
        /// FilterConditions.IsMatch(obj, true). Example: ViaSearch with two conditions still yields
        /// true, because only the ViaProperty case reaches IsMatch.
        /// </summary>
        public bool MatchesFilterConditions(ObjVerEx obj)
        {
            // Filter out all objects that don't match the conditions
            switch (this.FindTargets) {
                case FindTargetsType.ViaProperty: {
                        if (this.FilterConditions == null ||
                            !this.FilterConditions.Any())
                            return true;

                        return this.FilterConditions.IsMatch(obj, true);
                    }
            }

            return true;

        }
    }


    /// <summary>
    /// Root of the module configuration, typed to CopyPropertiesRule rules and
    /// AdvancedModuleSettings.
    /// </summary>
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<CopyPropertiesRule, AdvancedModuleSettings>
    {


        /// <summary>
        /// Getter and setter pass straight through to base.RuleGroups, so the override only
        /// attaches the serialized name RuleGroups and the editor labels, while storage stays in
        /// TriggerBasedModuleConfig.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Rule groups",
            ChildName = "Group"
        )]
        public override IEnumerable<RuleGroup<CopyPropertiesRule>> RuleGroups
        {
            get { return base.RuleGroups; }
            set { base.RuleGroups = value; }
        }

    }


}
