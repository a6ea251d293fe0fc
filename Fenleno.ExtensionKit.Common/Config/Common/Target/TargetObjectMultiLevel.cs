/*
 * Describes one level of a multi-level reference chain used to find target objects. Only four
 * members are serialized: the reference property, its direction, the static filter conditions and
 * the dynamic property conditions. The remaining TargetObject members are overridden with
 * IgnoreDataMember, which excludes them from serialization and leaves them at their values in
 * code. As a result, a level configured here cannot carry its own searches, sort, nested levels or
 * LookIn setting.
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
    public class TargetObjectMultiLevel : TargetObject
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
        /// Starts as an empty list, so an unconfigured level has no dynamic conditions rather than
        /// a null list.
        /// </summary>
        [DataMember(Order = 4, Name = "DynamicPropertyConditions")]
        [JsonConfEditor(IsRequired = false, ChildName = "Dynamic Property Condition", Label = "Dynamic Property Conditions", HelpText = "Property conditions to filter objects. Property values can be static or dynamic.")]
        public override IEnumerable<PropertyConditionExt> DynamicPropertyConditions { get; set; } = new List<PropertyConditionExt>();

        [IgnoreDataMember]
        public override FindTargetsType FindTargets { get; set; }

        /// <summary>
        /// Excluded from serialization, so configuration cannot nest further levels inside a level.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<TargetObjectMultiLevel> MultiLevelReferences { get; set; }

        [IgnoreDataMember]
        public override IEnumerable<Search.Search> Search { get; set; }

        [IgnoreDataMember]
        public override VaultSearchSort SearchSort { get; set; }

        /// <summary>
        /// Defaults to Multiple and, because it is excluded from serialization, keeps that value
        /// unless code sets it.
        /// </summary>
        [IgnoreDataMember]
        public override ReferenceLevel ReferenceLevel { get; set; } = ReferenceLevel.Multiple;

        [IgnoreDataMember]
        public override LookIn LookIn { get; set; }
    }
}
