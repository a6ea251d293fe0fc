/*
 * Describes one level of a multi-level reference chain that filters targets with
 * TargetPropertyCondition entries instead of the base dynamic property conditions. The reference
 * property, its direction, the static filter conditions and DynamicTargetPropertyConditions are
 * serialized. Every other TargetObject member is excluded with IgnoreDataMember, and
 * ReferenceLevel stays at Multiple unless code changes it.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    [DataContract]
    public class TargetObjectMultiLevelExt : TargetObject
    {
        /// <summary>
        /// Accepts only lookup or multi-select lookup property definitions, and may be left empty.
        /// </summary>
        [DataMember(Order = 1, Name = "Reference")]
        [JsonConfEditor(IsRequired = false, HelpText = "Property that acts as a reference between source and target objects.")]
        [MFPropertyDef(Required = false, AllowEmpty = true, Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup })]
        public override MFIdentifier Reference { get; set; }

        [DataMember(Order = 2, Name = "ReferenceDirection")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyDirection.Direct, Label = "Reference Direction", HelpText = "Type of reference between source and target objects. Direct is when source object references target objects, indirect is when target objects reference the source object.")]
        public override CopyDirection Direction { get; set; }

        [DataMember(Order = 3, Name = "FilterConditions")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, Label = "Filter Conditions", HelpText = "Optional search conditions used to find the targets.")]
        public override SearchConditionsJA FilterConditions { get; set; }

        /// <summary>
        /// Unlike TargetObjectMultiLevel, the base dynamic conditions are excluded here and have no
        /// initializer, so they stay null. Code needing conditions must read
        /// DynamicTargetPropertyConditions instead.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<PropertyConditionExt> DynamicPropertyConditions { get; set; }

        [IgnoreDataMember]
        public override FindTargetsType FindTargets { get; set; }

        [IgnoreDataMember]
        public override IEnumerable<TargetObjectMultiLevel> MultiLevelReferences { get; set; }

        [IgnoreDataMember]
        public override IEnumerable<Search.Search> Search { get; set; }

        [IgnoreDataMember]
        public override VaultSearchSort SearchSort { get; set; }

        /// <summary>
        /// Fixed at Multiple, because configuration cannot change an ignored member.
        /// </summary>
        [IgnoreDataMember]
        public override ReferenceLevel ReferenceLevel { get; set; } = ReferenceLevel.Multiple;

        [IgnoreDataMember]
        public override LookIn LookIn { get; set; }

        /// <summary>
        /// Starts as an empty list, so an unconfigured level yields no conditions rather than null.
        /// </summary>
        [DataMember(Order = 4, Name = "DynamicTargetPropertyConditions")]
        [JsonConfEditor(IsRequired = false, ChildName = "Dynamic Property Condition", Label = "Dynamic Property Conditions", HelpText = "Property conditions to filter objects. Property values can be static or dynamic.")]
        public IEnumerable<TargetPropertyCondition> DynamicTargetPropertyConditions { get; set; } = new List<TargetPropertyCondition>();
    }
}
