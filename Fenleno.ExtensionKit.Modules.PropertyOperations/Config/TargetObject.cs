/*
 * Configuration for one set of target objects: how to find them and which property setters to
 * apply to them. Targets are found either through a lookup property on the source, with a
 * reference direction and optional filter conditions, or through vault searches. The editor
 * attributes show only the fields for the chosen mode. MatchesFilterConditions applies the filter
 * conditions only in property mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
    /// <summary>
    /// The editor's HideWhen and ShowWhen expressions compare against the member name 'ViaSearch',
    /// so renaming that member changes which fields are shown.
    /// </summary>
    public enum FindTargetsType
    {
        ViaProperty,
        ViaSearch
    }

    [DataContract]
    public class TargetObject
    {
        /// <summary>
        /// ViaProperty is both the editor default and the enum's zero value, so an unset value
        /// means property mode.
        /// </summary>
        [DataMember(Order = 0, Name = "FindTargets")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = FindTargetsType.ViaProperty,
            Label = "Find targets",
            HelpText = "Specify how to find targets: via property reference or vault search.")
        ]
        public FindTargetsType FindTargets { get; set; }

        /// <summary>
        /// Only single-select or multi-select lookup properties can be picked here, and the field
        /// is hidden in search mode.
        /// </summary>
        [DataMember(Order = 1, Name = "Reference")]
        [MFPropertyDef(
            Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup },
            Required = false,
            AllowEmpty = true
        )]
        [JsonConfEditor(
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Property that acts as a reference between source and target objects."
        )]
        public MFIdentifier PropertyDef { get; set; }

        /// <summary>
        /// Direct is the editor default and also the zero value, so an unset direction behaves as
        /// Direct.
        /// </summary>
        [DataMember(Order = 2, Name = "ReferenceDirection")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = CopyDirection.Direct,
            Label = "Reference Direction",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Type of reference between source and target objects. Direct is when source object references target objects, indirect is when target objects reference the source object."
        )]
        public CopyDirection Direction { get; set; }

        /// <summary>
        /// Read only by MatchesFilterConditions, and only when targets are found via property.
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
        public SearchConditionsJA FilterConditions { get; set; }

        /// <summary>
        /// Hidden by default and shown only in search mode, the reverse of the property-mode fields
        /// above.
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
        public virtual IEnumerable<Search> Search { get; set; }

        /// <summary>
        /// Starts as an empty list when the object is built in code, so enumerating it needs no
        /// null check in that case.
        /// </summary>
        [DataMember(Order = 11, Name = "Properties")]
        [JsonConfEditor(
            ChildName = "Property setter",
            HelpText = "Properties to copy."
        )]
        public IEnumerable<PropertySetterWithUpdateBehavior> Mappings { get; set; } = new List<PropertySetterWithUpdateBehavior>();

        /// <summary>
        /// Returns true unless property mode is selected and at least one filter condition exists.
        /// For example, in ViaSearch mode with conditions set, it still returns true.
        /// </summary>
        public bool MatchesFilterConditions(ObjVerEx obj)
        {
            if (FindTargets == FindTargetsType.ViaProperty && FilterConditions != null && FilterConditions.Any())
            {
                return FilterConditions.IsMatch(obj);
            }

            return true;
        }
    }
}
