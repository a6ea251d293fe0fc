/*
 * Holds serializable configuration for mapping Excel data onto M-Files objects, with editor
 * attributes whose ShowWhen expressions show each field only when the chosen result type or lookup
 * mode needs it. The abstract base describes how a cell value is read (kind, culture, format) and
 * which property and lookup target it fills. Two matcher classes decide whether an existing object
 * is the target for a given row by comparing its ID, display ID or property display values with
 * the row's data. Both matchers read a shared dictionary keyed by field name, whose lists are
 * indexed by the row's position, so callers must fill it with one entry per row before matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles
{
    /// <summary>
    /// Members use DataMember Order 2 and up, so a derived class's Order 1 member (ExcelRow below)
    /// serializes first.
    /// </summary>
    [DataContract]
    public abstract class ExcelToMfMappingBase : LookupResultTypeBase
    {
        /// <summary>
        /// ShowWhen expressions below compare against this enum's names, 'SimpleValue',
        /// 'ObjectLookup' and 'ValueListLookup', so renaming an enum member hides the dependent
        /// fields.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = MFilesPropertyType.SimpleValue, Label = "Result M-Files property type", HelpText = "Specify what the result represents: simple value, object lookup or value list lookup.")]
        [DataMember(Order = 2, Name = "ResultType")]
        public virtual MFilesPropertyType ResultType { get; set; } = MFilesPropertyType.SimpleValue;

        /// <summary>
        /// The editor default is Text, but the property has no initializer, so the object holds the
        /// enum's zero value until configuration sets it.
        /// </summary>
        [JsonConfEditor(Label = "Cell value kind", HelpText = "Kind of value in cell.", DefaultValue = ResultKind.Text)]
        [DataMember(Order = 3, Name = "ValueKind")]
        public virtual ResultKind ValueKind { get; set; }

        /// <summary>
        /// Shown only when ValueKind is Date or Number, the two kinds whose text depends on
        /// culture.
        /// </summary>
        [JsonConfEditor(Label = "Value culture", HelpText = "Value culture", IsRequired = false, Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueKind' && (.value == 'Date' || .value == 'Number') }")]
        [DataMember(Order = 4, Name = "ValueCulture")]
        public virtual string ValueCulture { get; set; }

        /// <summary>
        /// Serialized under the name "ValueFormat" although the property is ResultFormat; changing
        /// either name breaks existing saved configuration.
        /// </summary>
        [JsonConfEditor(Label = "Date value format", HelpText = "Date value format", IsRequired = false,
            Hidden = true, ShowWhen = ".parent._children{.key == 'ValueKind' && .value == 'Date' }")]
        [DataMember(Order = 5, Name = "ValueFormat")]
        public virtual string ResultFormat { get; set; }

        /// <summary>
        /// Shown for object lookups mapped by object name or by object property.
        /// </summary>
        [MFObjType(Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Result M-Files object type", Hidden = true,
            ShowWhen =
                ".parent{ ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}",
            HelpText = "Object type of results.")]
        [DataMember(Order = 13, Name = "ResultObjectType")]
        public virtual MFIdentifier ResultObjectType { get; set; }

        /// <summary>
        /// The class picker is filtered by the object type chosen in ResultObjectType, so that type
        /// should be set first.
        /// </summary>
        [MFClass(Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false)]
        [MFSubstructureReference(Label = "Result M-Files object class", Hidden = true,
            FilterReferencePath = ".parent._children{.key == 'ResultObjectType' }",
            ShowWhen =
                ".parent{ ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}",
            HelpText = "Object class of results.")]
        [DataMember(Order = 14, Name = "ResultObjectClass")]
        public virtual MFIdentifier ResultObjectClass { get; set; }

        /// <summary>
        /// Initialized to an empty MFIdentifier rather than null, so code reading it gets an object
        /// even when the field was never configured; shown only when mapping by object property.
        /// </summary>
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Result M-Files object property", Hidden = true,
            ShowWhen =
                ".parent{ ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectProperty' }}",
            HelpText = "Object property of results.")]
        [DataMember(Order = 15, Name = "ResultObjectProperty")]
        public virtual MFIdentifier ResultObjectProperty { get; set; } = new MFIdentifier();

        /// <summary>
        /// Separates several lookup values in one cell for value list and object lookups; the
        /// initializer repeats the editor default ";" so code-created instances agree with the
        /// editor.
        /// </summary>
        [JsonConfEditor(Label = "Delimiter", HelpText = "Lookup values delimiter.",
            DefaultValue = ";", IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ResultType' && .value == 'ValueListLookup' } || ._children{ .key == 'ResultType' && .value == 'ObjectLookup' }}")]
        [DataMember(Order = 16, Name = "LookupDelimiter")]
        public virtual string LookupDelimiter { get; set; } = ";";

        /// <summary>
        /// Defaults to false, so lookups that find nothing do not create vault items unless this is
        /// switched on.
        /// </summary>
        [JsonConfEditor(Label = "Create if doesn't exist",
            Hidden = true,
            ShowWhen =
                ".parent{ ._children{ .key == 'ResultType' && (.value == 'ObjectLookup' || .value == 'ValueListLookup') } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' } || ._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' }}",
            HelpText =
                "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.",
            IsRequired = false, DefaultValue = false)]
        [DataMember(Order = 17, Name = "CreateIfNotExists")]
        public virtual bool CreateIfNotExists { get; set; } = false;
        
        /// <summary>
        /// The editor limits this to 1–90 seconds; the initializer matches the editor default of
        /// 60.
        /// </summary>
        [JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false, HelpText = "Search timeout in seconds.", Hidden = true,
            ShowWhen =
                ".parent{ ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}")]
        [DataMember(Order = 18, Name = "SearchTimeout")]
        public virtual int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// The M-Files property that receives the mapped cell value.
        /// </summary>
        [JsonConfEditor(Label = "Property", HelpText = "Property to set.")]
        [MFPropertyDef(Required = false)]
        [DataMember(Order = 19, Name = "Property")]
        public virtual MFIdentifier Property { get; set; }
    }

    /// <summary>
    /// Row-based matcher: a target object is accepted only when every configured row condition
    /// holds.
    /// </summary>
    [DataContract]
    public class RowMatchTargetObjBy
    {
        [JsonConfEditor(IsRequired = false, Label = "Row conditions", ChildName = "Row condition", HelpText = "Status field or property conditions to match target objects with data from excel document. \nOnly matched targets will be updated with data from excel document.")]
        [DataMember(Order = 1, Name = "RowStatusFieldPropertyConditions")]
        public IEnumerable<RowStatusFieldProperty> RowStatusFieldPropertyCondition { get; set; }

        /// <summary>
        /// Returns false for a null target or a null condition list; an empty list makes All return
        /// true, so every non-null target matches.
        /// </summary>
        public bool Matches(ObjVerEx target, List<PropertyValue> excelRow, int index, Dictionary<string, List<string>> statusFieldValues)
            => target != null &&
               RowStatusFieldPropertyCondition != null &&
               RowStatusFieldPropertyCondition.All(rsp => IsMatchedFieldOrProperty(target, rsp, excelRow, statusFieldValues, index));
               

        /// <summary>
        /// Compares one condition against the target; index selects this row's entry in each list
        /// of statusFieldValues.
        /// </summary>
        public bool IsMatchedFieldOrProperty(ObjVerEx target, RowStatusFieldProperty statusFieldProperty, IEnumerable<PropertyValue> excelRow, Dictionary<string, List<string>> statusFieldValues, int index)
        {
            bool isMatch;
            switch (statusFieldProperty.Field)
            {
                case StatusFieldTypeExt.ID:
                    var id = target.ID.ToString();
                    // Keys are compared with the field's enum name, e.g. "ID"; if no key matches,
                    // the default pair has a null Value and the indexing on the next line throws.
                    var idKeyValuePair = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    // Example: statusFieldValues["ID"] = ["12", "15"], index 1, target.ID 15 gives
                    // "15" == "15", a match.
                    var idMatch = idKeyValuePair.Value[index];
                    isMatch = id == idMatch;
                    break;
                case StatusFieldTypeExt.ExternalID:
                    // Display IDs are compared as strings, exact and case-sensitive.
                    var displayId = target.Info.DisplayID;
                    var displayIDKeyValuePair = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    var displayIdMatch = displayIDKeyValuePair.Value[index];
                    
                    isMatch = displayId == displayIdMatch;
                    break;
                case StatusFieldTypeExt.Property:
                    // SingleOrDefault throws if the row holds two values for the same property
                    // definition; a missing one gives null.
                    var excelPropertyValue = excelRow.SingleOrDefault(p => p.PropertyDef == statusFieldProperty.Property.ID);

                    string excelPropertyValueData = excelPropertyValue?.Value.DisplayValue;
                    var propertyValue = target.Properties.GetProperty(statusFieldProperty.Property.ID);
                    var propertyValueData = propertyValue?.Value.DisplayValue;
                    // A target without the property never matches; a row without it yields null
                    // data, which equals only a null display value on the target.
                    isMatch = propertyValue != null && excelPropertyValueData == propertyValueData;
                    break;

                // Any other field value fails the condition, so Matches returns false for it.
                default:
                    isMatch = false;
                    break;
            }

            return isMatch;
        }
    }

    /// <summary>
    /// Column-based matcher with the same comparison rules as the row matcher, applied to column
    /// conditions.
    /// </summary>
    [DataContract]
    public class ColumnMatchTargetObjBy
    {
        [JsonConfEditor(IsRequired = false, Label = "Column conditions", ChildName = "Column condition", HelpText = "Status field or property conditions to match target objects with data from excel document. \nOnly matched targets will be updated with data from excel document.")]
        [DataMember(Order = 1, Name = "ColumnStatusFieldPropertyCondition")]
        public IEnumerable<ColumnStatusFieldProperty> ColumnStatusFieldPropertyCondition { get; set; }

        /// <summary>
        /// Same rule as the row matcher: a null target or null list gives false, and an empty list
        /// matches any non-null target.
        /// </summary>
        public bool Matches(ObjVerEx target, List<PropertyValue> excelRow, int index, Dictionary<string, List<string>> statusFieldValues)
            => target != null &&
               ColumnStatusFieldPropertyCondition != null &&
               ColumnStatusFieldPropertyCondition.All(rsp => IsMatchedFieldOrProperty(target, rsp, excelRow, statusFieldValues, index));

        /// <summary>
        /// Shares the row matcher's logic: ID and display ID are compared with statusFieldValues at
        /// index, and properties by display value.
        /// </summary>
        public bool IsMatchedFieldOrProperty(ObjVerEx target, ColumnStatusFieldProperty statusFieldProperty, IEnumerable<PropertyValue> excelRow, Dictionary<string, List<string>> statusFieldValues, int index)
        {
            bool isMatch;
            switch (statusFieldProperty.Field)
            {
                case StatusFieldTypeExt.ID:
                    var id = target.ID.ToString();
                    // The key must exist and its list must reach index, otherwise this lookup or
                    // the indexing below throws.
                    var idKeyValuePair = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    var idMatch = idKeyValuePair.Value[index];
                    isMatch = id == idMatch;
                    break;
                case StatusFieldTypeExt.ExternalID:
                    var displayId = target.Info.DisplayID;
                    var displayIDKeyValuePair = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    var displayIdMatch = displayIDKeyValuePair.Value[index];

                    isMatch = displayId == displayIdMatch;
                    break;
                case StatusFieldTypeExt.Property:
                    // Throws if the row carries duplicate values for this property definition.
                    var excelPropertyValue = excelRow.SingleOrDefault(p => p.PropertyDef == statusFieldProperty.Property.ID);

                    string excelPropertyValueData = excelPropertyValue?.Value.DisplayValue;
                    var propertyValue = target.Properties.GetProperty(statusFieldProperty.Property.ID);
                    var propertyValueData = propertyValue?.Value.DisplayValue;
                    isMatch = propertyValue != null && excelPropertyValueData == propertyValueData;
                    break;

                default:
                    isMatch = false;
                    break;
            }

            return isMatch;
        }
    }

    /// <summary>
    /// Mapping tied to one Excel row, adding the row number to the shared base settings.
    /// </summary>
    [DataContract]
    public class ExcelRow2MFMapping : ExcelToMfMappingBase
    {
        /// <summary>
        /// Order 1 puts this ahead of all base-class members in serialized output.
        /// </summary>
        [JsonConfEditor(Label = "Excel row", Hidden = false)]
        [DataMember(Order = 1, Name = "ExcelRow")]
        public int ExcelRow { get; set; }

        
    }
}
