/*
 * Holds the settings for one Excel-to-M-Files action and finds the vault objects it targets. Each
 * setting is a data-contract member that the M-Files configuration editor shows or hides through
 * its ShowWhen and HideWhen expressions, which test sibling keys such as ActionType, IsVertical,
 * GetDataFromRange and CreateIfNotExists. Single-cell settings (Sheet, Column, Row) and range
 * settings (StartColumn through LastRow, the mappings and the match conditions) are mostly shown
 * in turn, so the editor shows one source layout at a time. At run time, Property picks which
 * identifier to write from ValueType, and GetTargetObjectsBySearch merges the results of the
 * configured target searches for a host object.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Config.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.ColumnMappings;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles
{
    /// <summary>
    /// The editor expressions read serialized keys, so they depend on each DataMember Name and not
    /// on the C# property name; renaming a Name breaks every expression and stored configuration
    /// that refers to it.
    /// </summary>
    [DataContract]
    public class Excel2MFilesAction : ToMFilesActionRule
    {
        /// <summary>
        /// Nullable, so a configuration saved without this key deserializes as null, and Property
        /// then returns null. It is hidden when ActionType is Range.
        /// </summary>
        [DataMember(Order = 6, Name = "ValueType")]
        [JsonConfEditor(Label = "Value type",
            DefaultValue = ExcelValueType.SimpleValue,
            HelpText = "Type of property value to set.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ActionType' && .value == 'Range' }")]
        public ExcelValueType? ValueType { get; set; }

        /// <summary>
        /// Shown only when ActionType is Property and ValueType is Object or ValueListItem. Its
        /// value also decides whether the editor shows Column and Row or the Start and Last bounds
        /// below.
        /// </summary>
        [DataMember(Order = 7, Name = "LookupType")]
        [JsonConfEditor(Label = "Lookup type",
            DefaultValue = ExcelLookupType.Cell,
            HelpText = "How lookup values are set in excel document. \n - Cell: all values are in one cell. \n - HorizontalRange: each value is in own column in the same row. \n - VerticalRange: each value is in own row in the same column.",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ActionType' && .value == 'Property' } && ._children{ .key == 'ValueType' && (.value == 'Object' || .value == 'ValueListItem') } }")]
        public ExcelLookupType LookupType { get; set; } = ExcelLookupType.Cell;

        /// <summary>
        /// Switches the data source. When true, Range is shown and Sheet, Column and Row are
        /// hidden. When false, the reverse holds, and the Start and Last bounds may show depending
        /// on ActionType.
        /// </summary>
        [DataMember(Order = 13, Name = "GetDataFromRange")]
        [JsonConfEditor(Label = "Get excel data from range",
            DefaultValue = false,
            HelpText = "Determines whether excel data will be read from the range or the defined sheet.")]
        public bool GetDataFromRange { get; set; } = false;

        /// <summary>
        /// Defaults to an empty string rather than null. It is visible only while GetDataFromRange
        /// is true.
        /// </summary>
        [DataMember(Order = 14, Name = "Range")]
        [JsonConfEditor(Label = "Range",
            ClearOnCopy = false,
            IsRequired = false,
            DefaultValue = "",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'GetDataFromRange' && .value == true }",
            HelpText = "Name of the range mapping will be sourced from.")]
        public string Range { get; set; } = "";

        /// <summary>
        /// Hidden when GetDataFromRange is true; otherwise it defaults to "Sheet1".
        /// </summary>
        [DataMember(Order = 15, Name = "Sheet")]
        [JsonConfEditor(Label = "Sheet",
            ClearOnCopy = false,
            IsRequired = false,
            DefaultValue = "Sheet1",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'GetDataFromRange' && .value == true }",
            HelpText = "Name of the sheet mapping will be sourced from.")]
        public string Sheet { get; set; } = "Sheet1";

        /// <summary>
        /// Hidden when any one of three conditions holds: ActionType is Range, LookupType is not
        /// Cell, or GetDataFromRange is true. For example, Property with a Cell lookup reading a
        /// sheet shows this field. The mask accepts only uppercase letters, so "a" or "A1" is
        /// rejected.
        /// </summary>
        [DataMember(Order = 16, Name = "Column", IsRequired = false)]
        [JsonConfEditor(Label = "Column",
            HelpText = "Excel column to use as mapping source (A, B, C,..).",
            DefaultValue = 'A',
            RegExMask = "^[A-Z]+$",
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value != 'Cell' } || ._children{ .key == 'GetDataFromRange' && .value == true } }")]
        public string Column { get; set; } = "A";

        /// <summary>
        /// Shares Order 16 with Column. DataContract serialization orders members with the same
        /// Order by name, so Column comes before Row. The editor bounds are 0 to 0x100000
        /// (1,048,576).
        /// </summary>
        [DataMember(Order = 16, Name = "Row", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Row",
            HelpText = "Excel row to use as mapping source (1,2,3,...).",
            DefaultValue = 0x1,
            Min = 0x0,
            Max = 0x100000,
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value != 'Cell' } || ._children{ .key == 'GetDataFromRange' && .value == true } }")]
        public int Row { get; set; } = 1;

        /// <summary>
        /// Shown under the reverse condition of Column and Row, provided GetDataFromRange is not
        /// true. Example: ActionType Property, ValueType Object, LookupType HorizontalRange and
        /// GetDataFromRange false hide Column and Row and show this field with StartRow, LastColumn
        /// and LastRow.
        /// </summary>
        [DataMember(Order = 18, Name = "StartColumn", IsRequired = false)]
        [JsonConfEditor(Label = "Start column",
            HelpText = "Excel column to use as mapping source (A, B, C,..).",
            DefaultValue = 'A',
            RegExMask = "^[A-Z]+$",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'GetDataFromRange' && .value != true } && (._children{.key == 'ActionType' && .value == 'Range' } || (._children{ .key == 'ActionType' && .value == 'Property' } && ._children{ .key == 'LookupType' && .value != 'Cell' })) }")]
        public string StartColumn { get; set; } = "A";

        [DataMember(Order = 19, Name = "StartRow", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Start row",
            HelpText = "Excel row to use as mapping source (1,2,3,...).",
            DefaultValue = 0x1,
            Min = 0x0,
            Max = 0x100000,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'GetDataFromRange' && .value != true } && (._children{.key == 'ActionType' && .value == 'Range' } || (._children{ .key == 'ActionType' && .value == 'Property' } && ._children{ .key == 'LookupType' && .value != 'Cell' })) }")]
        public int StartRow { get; set; } = 1;

        /// <summary>
        /// Has no default, so it stays null unless configured, unlike StartColumn, which defaults
        /// to "A".
        /// </summary>
        [DataMember(Order = 20, Name = "LastColumn", IsRequired = false)]
        [JsonConfEditor(Label = "Last column",
            HelpText = "Last column of excel data range to use as mapping source (A, B, C,..).",
            RegExMask = "^[A-Z]+$",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'GetDataFromRange' && .value != true } && (._children{.key == 'ActionType' && .value == 'Range' } || (._children{ .key == 'ActionType' && .value == 'Property' } && ._children{ .key == 'LookupType' && .value != 'Cell' })) }")]
        public string LastColumn { get; set; }

        /// <summary>
        /// Nullable with no default, so null means no last row has been configured.
        /// </summary>
        [DataMember(Order = 21, Name = "LastRow", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Last Row",
            HelpText = "Last row of excel data range to use as mapping source (1,2,3,...).",
            Min = 0x0,
            Max = 0x100000,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'GetDataFromRange' && .value != true } && (._children{.key == 'ActionType' && .value == 'Range' } || (._children{ .key == 'ActionType' && .value == 'Property' } && ._children{ .key == 'LookupType' && .value != 'Cell' })) }")]
        public int? LastRow { get; set; }

        /// <summary>
        /// Shown only for the Range action type and defaults to true.
        /// </summary>
        [DataMember(Order = 23, Name = "SkipErrorValues", IsRequired = false)]
        [JsonConfEditor(Label = "Skip error values? ",
            DefaultValue = true,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ActionType' && .value == 'Range' }",
            HelpText = "Whether to skip error values in data.")]
        public bool SkipErrorValues { get; set; } = true;

        /// <summary>
        /// Shown only for the Range action type. Left false, a column's type comes from its first
        /// row, so later rows of another type rely on that first inference.
        /// </summary>
        [DataMember(Order = 24, Name = "MixedValueTypesInColumn", IsRequired = false)]
        [JsonConfEditor(Label = "Mixed value types in column",
            DefaultValue = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ActionType' && .value == 'Range' }",
            HelpText = "When set to false, each column type will be inferred from the type of the first row. If set to true, each column will be read as string.")]
        public bool MixedValueTypesInColumn { get; set; } = false;

        /// <summary>
        /// Shown only when ActionType is Range and IsVertical is false.
        /// </summary>
        [DataMember(Order = 25, Name = "MultipleObjectsInColumn", IsRequired = false)]
        [JsonConfEditor(Label = "Multiple objects in column",
            DefaultValue = false,
            Hidden = true,
            HelpText = "When set to false, all rows in the table will be extracted as part of one object. When set to true, you need to define number of rows for each object in the table.",
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range'} && ._children{.key == 'IsVertical' && .value == false } }")]
        public bool MultipleObjectsInColumn { get; set; } = false;

        /// <summary>
        /// Shown whenever MultipleObjectsInColumn is true, with no ActionType test of its own. It
        /// has no editor default, so unless configured it is 0.
        /// </summary>
        [DataMember(Order = 26, Name = "RowsForOneObject", IsRequired = false)]
        [JsonConfEditor(Label = "Rows for one object",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'MultipleObjectsInColumn' && .value == true }",
            HelpText = "Use multiple rows when creating or updating objects.")]
        public int RowsForOneObject { get; set; }

        /// <summary>
        /// Shown only when CreateIfNotExists is true and ActionType is Range. CheckForDuplicates
        /// below uses the same condition.
        /// </summary>
        [DataMember(Order = 30, Name = "SkipExistingObjects", IsRequired = false)]
        [JsonConfEditor(Label = "Skip updates of existing objects",
            DefaultValue = false,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'CreateIfNotExists' && .value == true } && ._children{.key == 'ActionType' && .value == 'Range'}}",
            HelpText = "When set to true, existing objects in the vault will not be updated. " +
                       "And only new objects from new rows or columns will be created in the vault.")]
        public bool SkipExistingObjects { get; set; } = false;

        [DataMember(Order = 31, Name = "CheckForDuplicates")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = false,
            Label = "Duplicates detection",
            HelpText = "Whether to check for duplicates in the excel data when importing new objects.",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'CreateIfNotExists' && .value == true } && ._children{.key == 'ActionType' && .value == 'Range'}}")]
        public bool CheckForDuplicates { get; set; } = false;

        /// <summary>
        /// Shown only when CheckForDuplicates is true. It stays null unless configured.
        /// </summary>
        [DataMember(Order = 32, Name = "DuplicateDetectionRule")]
        [JsonConfEditor(IsRequired = false,
            Label = "Duplicates detection rule",
            HelpText = "Sets of properties that must be unique for object in excel data.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'CheckForDuplicates' && .value == true }")]
        public ExcelDuplicateDetectionRule DuplicateDetectionRule { get; set; }

        /// <summary>
        /// This field and RowMatchTargetConfig share Order 33 and a label. Their ShowWhen
        /// expressions differ only in IsVertical (true here, false there), so the editor shows one
        /// of the two.
        /// </summary>
        [DataMember(Order = 33, Name = "ColumnMatchTargetConfig", IsRequired = false)]
        [JsonConfEditor(Label = "Match target condition",
            ChildName = "Match condition",
            HelpText = "Define M-Files status field and property conditions to match existing object values with values from excel.\nMultiple match conditions are combined with OR operator. \nMultiple conditions inside match condition are combined with AND operator.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range'} && ._children{.key == 'IsVertical' && .value == true } }")]
        public IEnumerable<ColumnMatchTargetObjBy> ColumnMatchTargetConfig { get; set; }

        [DataMember(Order = 33, Name = "RowMatchTargetConfig", IsRequired = false)]
        [JsonConfEditor(Label = "Match target condition",
            ChildName = "Match condition",
            HelpText = "Define M-Files status field and property conditions to match existing object values with values from excel.\nMultiple match conditions are combined with OR operator. \nMultiple conditions inside match condition are combined with AND operator.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range'} && ._children{.key == 'IsVertical' && .value == false } }")]
        public IEnumerable<RowMatchTargetObjBy> RowMatchTargetConfig { get; set; }

        /// <summary>
        /// Serialized under the key "ExcelColumnMappings", not the property name. It is shown only
        /// for the Range action type with IsVertical true.
        /// </summary>
        [DataMember(Order = 34, Name = "ExcelColumnMappings", IsRequired = false)]
        [JsonConfEditor(Label = "Excel column mappings",
            ChildName = "Column mapping",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range' } && ._children{.key == 'IsVertical' && .value == true } }")]
        public IEnumerable<ExcelColumn2MFMapping> ExcelColumnMappingsConfig { get; set; }

        /// <summary>
        /// The row-wise counterpart, serialized as "ExcelRowMappings" and shown when IsVertical is
        /// false. It shares Order 34 with the column mappings.
        /// </summary>
        [DataMember(Order = 34, Name = "ExcelRowMappings", IsRequired = false)]
        [JsonConfEditor(Label = "Excel row mappings",
            ChildName = "Row mapping",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range' } && ._children{.key == 'IsVertical' && .value == false } }")]
        public IEnumerable<ExcelRow2MFMapping> ExcelRowMappingsConfig { get; set; }

        /// <summary>
        /// Computed from other members and marked IgnoreDataMember, so it is never written to or
        /// read from the stored configuration.
        /// </summary>
        [IgnoreDataMember]
        public MFIdentifier Property
        {
            get
            {
                // Object and ValueListItem both use the lookup identifier; SimpleValue uses the
                // simple one.
                switch (ValueType)
                {
                    case ExcelValueType.SimpleValue:
                        return SimpleProperty;
                    case ExcelValueType.Object:
                    case ExcelValueType.ValueListItem:
                        return LookupProperty;
                    // Reached when ValueType is null or any other enum value. In that case the
                    // caller gets no identifier.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets objects in M-Files that match given configuration criteria
        /// </summary>
        /// <param name="host">Target object</param>
        /// <param name="searchTimeout">Timeout for object search</param>
        /// <returns>List of matched objects</returns>
        public List<ObjVerEx> GetTargetObjectsBySearch(ObjVerEx host, int searchTimeout)
        {
            // A null host gives an empty list, not null, so callers can enumerate the result
            // without a null check.
            List<ObjVerEx> list = new List<ObjVerEx>();
            if (host == null)
                return list;

            // A null TargetSearch is treated as an empty list, and null entries are skipped by the
            // null-conditional call. Results are appended in search order with no removal of
            // duplicates, so an object found by two searches appears twice.
            foreach (var item in TargetSearch ?? new List<Search>())
            {
                // Each search gets no sort order and the same searchTimeout value, and a null
                // result adds nothing.
                var objs = item?.Find(host, (VaultSearchSort)null, searchTimeout, true);
                if (objs != null)
                    list.AddRange(objs);
            }
            return list;
        }
    }
}
