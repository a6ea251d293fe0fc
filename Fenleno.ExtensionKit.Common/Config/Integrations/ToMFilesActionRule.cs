using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Integrations;
using MFilesAPI;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// Main configuration for property mapping.
    /// </summary>
    [DataContract]
    public class ToMFilesActionRule
    {
        /// <summary>
        /// Unique action name.
        /// </summary>
        [DataMember(Order = 1, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Unique action name.")]
        public string Name { get; set; }
        /// <summary>
        /// Specifies whether action is in use.
        /// </summary>
        [DataMember(Order = 2, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = ("Specifies whether the action is in use."))]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Determines whether single property or whole table (range) will be mapped.
        /// </summary>
        [DataMember(Order = 3, Name = "ActionType")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ActionType.Property, Label = "Action type",
            HelpText = "Choose whether you want to map single property or table range from word document.", Hidden = false)]
        public ActionType ActionType { get; set; }

        /// <summary>
        /// Action mode specifying whether properties will be mapped on target object found by search, or on source object.
        /// </summary>
        [DataMember(Order = 4, Name = "MapMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyModeExt.SpecifyTargetObject, Label = "Map mode", 
            HelpText = "Determines whether properties will be mapped on specified target object, or on source object.", Hidden = false,
            HideWhen = ".parent._children{.key == 'ActionType' && .value == 'Range' }")]
        public CopyModeExt MapMode { get; set; }

        /// <summary>
        /// Target object to map properties to.
        /// </summary>
        [DataMember(Order = 5, Name = "Target")]
        [JsonConfEditor(Hidden = false, Label = "Target object",
            HideWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range' } || (._children{.key == 'CopyMode' && .value == 'OnSourceObject' } || ._children{.key == 'MapMode' && .value == 'SourceObject' }) }",
            HelpText = "Target object properties will be mapped to.")]
        public TargetObject TargetObj { get; set; } = new TargetObject();

        /// <summary>
        /// List of filters used to look for target objects.
        /// </summary>
        [DataMember(Order = 40, Name = "TargetSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Target search", Hidden = true, ShowWhen = ".parent._children{ .key == 'ActionType' && .value == 'Range' }",
            HelpText = "Search filters used to find targets. Multiple searches are combined with OR operator. Multiple conditions inside search filter are combined with AND operator.")]
        public virtual IEnumerable<Common.Search.Search> TargetSearch { get; set; }

        /// <summary>
        /// Vertical or horizontal table direction.
        /// </summary>
        [DataMember(Order = 10, Name = "IsVertical", IsRequired = false)]
        [JsonConfEditor(Label = "Is vertical?", DefaultValue = true, Hidden = true, HelpText = "Columns of table are vertical",
            ShowWhen = ".parent._children{.key == 'ActionType' && .value == 'Range' }")]
        public bool IsVertical { get; set; } = true;

        /// <summary>
        /// Specifies whether first row of table contains column names.
        /// </summary>
        [DataMember(Order = 20, Name = "ColumnNamesInFirstRow", IsRequired = false)]
        [JsonConfEditor(Label = "Column names in first row", DefaultValue = true, Hidden = true,
            ShowWhen = ".parent._children{.key == 'ActionType' && .value == 'Range' }")]
        public virtual bool ColumnNamesInFirstRow { get; set; } = true;

        /// <summary>
        /// Indicates a string delimiter to separate multiple values for 'lookup' or 'multiselect lookup' property types.
        /// </summary>
        [DataMember(Order = 21, Name = "Delimiter")]
        [JsonConfEditor(Label = "Delimiter", HelpText = "Lookup values delimiter.",
            IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{ .key == 'ValueType' && (.value == 'ValueListItem' || .value == 'Object') } }")]
        public string Delimiter { get; set; } = ";";

        /// <summary>
        /// Create value list item or object that is not existing.
        /// </summary>
        [DataMember(Order = 22, Name = "CreateIfNotExists")]
        [JsonConfEditor(Label = "Create if doesn't exist",
            HelpText = "Create object or value list item if it does not exist in vault. For value lists, make sure that 'Allow users to add new values to this list' item is enabled. "
            + "Only objects without any required properties can be created this way, because only name and class will be set upon creation.",
            IsRequired = false, DefaultValue = false, Hidden = true, ShowWhen = ".parent{._children{ .key == 'ValueType' && (.value == 'Object' || .value == 'ValueListItem') } || ._children{ .key == 'ActionType' && .value == 'Range'}}")]
        public bool? CreateIfNotExists { get; set; }


        /// <summary>
        /// Property used for mapping text, number, or date values.
        /// </summary>
        [DataMember(Order = 24, Name = "SimpleProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Simple property", HelpText = "Simple property definition for excel action mapping.",
            HideWhen = ".parent{._children{ .key == 'ActionType' && .value != 'Property' } || ._children{ .key == 'ValueType' && .value != 'SimpleValue'  } }")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier SimpleProperty { get; set; }

        /// <summary>
        /// Lookup property. Used only when value type is set to value list item or object.
        /// </summary>
        [DataMember(Order = 25, Name = "LookupProperty")]
        [MFPropertyDef(AllowEmpty = true, Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup })]
        [JsonConfEditor(IsRequired = false, HelpText = "Lookup property definition for excel action mapping.", Label = "Lookup property", Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ValueType' && (.value == 'ValueListItem' || .value == 'Object') } }")]
        public MFIdentifier LookupProperty { get; set; }

        /// <summary>
        /// Unlike the other fields this one has no summary; it is shown in the editor only for
        /// range actions with creation enabled, and the class picker below filters its choices by
        /// this object type.
        /// </summary>
        [DataMember(Order = 27, Name = "ObjectType")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Type of object that will be created.", Label = "Object type", Hidden = true, ShowWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } && ._children{ .key == 'CreateIfNotExists' && .value == true }}")]
        public MFIdentifier ObjType { get; set; }

        /// <summary>
        /// For mapping to lookup/multiline lookup. Specifies class of created object or missing object.
        /// </summary>
        [DataMember(Order = 28, Name = "NewObjectClass")]
        [MFClass(AllowEmpty = true, Required = false)]
        [MFSubstructureReference(Label = "Object class", HelpText = "Class of object that will be created.", FilterReferencePath = ".parent._children{.key == 'ObjectType' }", Hidden = true, ShowWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } && ._children{ .key == 'CreateIfNotExists' && .value == true }}")]
        public MFIdentifier NewObjectClass { get; set; }

        /// <summary>
        /// For mapping to lookup/multiline lookup.
        /// </summary>
        [DataMember(Order = 29, Name = "ObjectClass")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object class", HelpText = "Class of object that will be referenced on selected lookup.", Hidden = true, ShowWhen = ".parent{._children{ .key == 'ValueType' && .value == 'Object'} && ._children{ .key == 'CreateIfNotExists' && .value == true }}")]
        public MFIdentifier ObjectClass { get; set; }

        /// <summary>
        /// List of property setters to be used when this action rule is applied.
        /// </summary>
        [DataMember(Order = 50, Name = "Properties")]
        [JsonConfEditor(ChildName = "Property setter", Label = "Properties", Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ActionType' && .value == 'Range' }",
            HelpText = "Properties that will be set on target objects. Can be either static or dynamic, referencing properties from source.")]
        public List<PropertySetterFromSource> Properties { get; set; } = new List<PropertySetterFromSource>();

        /// <summary>
        /// Determines whether single property is mapped or whole range.
        /// </summary>
        [IgnoreDataMember]
        public bool IsRangeActionType => ActionType == ActionType.Range;

        /// <summary>
        /// Get all target objects by set searches.
        /// </summary>
        /// <param name="host">Host object-version, used for source object properties.</param>
        /// <param name="searchTimeout">Timeout in milliseconds.</param>
        /// <returns>List of found targets.</returns>
        public List<ObjVerEx> GetTargetObjectsBySearch(ObjVerEx host, int searchTimeout)
        {
            // Results from every search are appended in order, so an object matched by several
            // searches appears once per match; duplicates are not removed, which gives the OR
            // combination described in the editor help.
            var foundObjects = new List<ObjVerEx>();
            // With no host there is nothing to resolve source-based conditions against, so no
            // search runs.
            if (host == null) return foundObjects;
            // A null search list counts as "no searches" and gives an empty result, not an error.
            var searches = this.TargetSearch ?? new List<Common.Search.Search>();

            foreach (var search in searches)
            {
                // Null entries in the configured list are skipped, and a search that returns null
                // adds nothing.
                var result = search?.Find(host, null, searchTimeout);
                if (result != null)
                    foundObjects.AddRange(result);
            }
            return foundObjects;
        }
        /// <summary>
        /// Get all target objects.
        /// </summary>
        /// <param name="source">Host object-version, used for source object properties.</param>
        /// <param name="action">Action used for this mapping.</param>
        /// <param name="timeout">Timeout in milliseconds.</param>
        /// <returns>List of found targets.</returns>
        public static List<ObjVerEx> GetTargetObjects(ObjVerEx source, ToMFilesActionRule action, int timeout)
        {
            // A missing source or rule yields an empty list rather than null, so callers can
            // iterate without checking.
            if (source == null || action == null)
                return new List<ObjVerEx>();

            // use target search filters when action type is set to range
            if (action.ActionType == ActionType.Range)
            {
                // Range actions ignore MapMode and TargetObj entirely, because the editor hides
                // both when the action type is Range.
                var objList = action.GetTargetObjectsBySearch(source, timeout);
                // The filter never depends on the element, so it keeps every found object; only
                // the null check on the result matters, and GetTargetObjectsBySearch never returns
                // null.
                return objList?.Where((t) => action.TargetSearch != null).ToList();
            }

            // Mapping onto the source needs no search, so the result is always exactly one object:
            // the source itself.
            if (action.MapMode == CopyModeExt.SourceObject)
                return new List<ObjVerEx>() { source };

            // use target search for single property 
            var targetObjects = global::Fenleno.ExtensionKit.Common.Integrations.TargetSearch.GetTargets(source, action.TargetObj, timeout);
            // Targets found for a single property are kept only if TargetObj is set and its filter
            // conditions match; this returns null if GetTargets returns null.
            return targetObjects?.Where(t => action.TargetObj != null && action.TargetObj.MatchesFilterConditions(t)).ToList();
        }
    }
}
