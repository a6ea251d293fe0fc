/*
 * Settings for one action that reads values from a Word document into M-Files properties, plus two
 * values derived from them. The editor attributes switch the form between two modes, chosen by the
 * inherited ActionType. A single-value mode reads one cell, bookmark or textbox, while Range mode
 * reads a block of table cells. In Range mode the inherited IsVertical decides whether one object
 * spans rows or columns, and both the visible fields and Increment follow that choice.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Word;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.ColumnMappings;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.RowMappings;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles
{
    /// <summary>
    /// Saved configurations are matched by each DataMember Name rather than the property name, so
    /// changing a Name leaves earlier saved values unread.
    /// </summary>
    [DataContract]
    public class Word2MFilesAction : ToMFilesActionRule
    {
        /// <summary>
        /// Decides which inherited identifier Property returns. It is hidden in Range mode, where
        /// it keeps its saved value or the SimpleValue default.
        /// </summary>
        [JsonConfEditor(
            Label = "Value type",
            DefaultValue = WordValueType.SimpleValue,
            HelpText = "Type of property value to set.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ActionType' && .value == 'Range' }"
        )]
        [DataMember(Name = "ValueType", Order = 6)]
        public WordValueType ValueType { get; set; } = WordValueType.SimpleValue;

        /// <summary>
        /// Where a single value is read from. This choice shows or hides the three wildcard lists
        /// and Row/Column below, and the field is hidden in Range mode.
        /// </summary>
        [JsonConfEditor(
            Label = "Lookup type",
            DefaultValue = WordLookupType.Cell,
            HelpText = "How lookup values are set in word document. \n - Cell: all values are in one cell. \n - Textbox: value is in the textbox. \n - Bookmark: value is on the named bookmark. \n",
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' }}"
        )]
        [DataMember(Name = "LookupType", Order = 7)]
        public WordLookupType LookupType { get; set; } = WordLookupType.Cell;

        /// <summary>
        /// Hidden only for Bookmark and Textbox and not tied to ActionType. Range mode therefore
        /// shows it too, unless the hidden LookupType still holds Bookmark or Textbox.
        /// </summary>
        [JsonConfEditor(
            Label = "Tables wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            HideWhen = ".parent{._children{ .key == 'LookupType' && .value == 'Bookmark' } || ._children{ .key == 'LookupType' && .value == 'Textbox' } }",
            ChildTypeEditor = "placeholderText",
            HelpText = "Tables wildcards used to select word tables from word file to use as data."
        )]
        [DataMember(Name = "TablesWildcards", Order = 8, IsRequired = false)]
        public IEnumerable<string> TablesWildcards { get; set; }

        /// <summary>
        /// Starts hidden and appears only for LookupType Bookmark.
        /// </summary>
        [JsonConfEditor(
            Label = "Bookmark wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            ChildTypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'LookupType' && .value == 'Bookmark' }",
            HelpText = "Bookmark wildcards used to select word tables from word file to use as data."
        )]
        [DataMember(Name = "BookmarksWildcards", Order = 9, IsRequired = false)]
        public IEnumerable<string> BookmarksWildcards { get; set; }

        /// <summary>
        /// For Cell, Bookmark and Textbox, exactly one of the three wildcard lists is visible:
        /// tables, bookmarks or textboxes respectively.
        /// </summary>
        [JsonConfEditor(
            Label = "Textboxes wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            ChildTypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'LookupType' && .value == 'Textbox' }",
            HelpText = "Textboxes wildcards used to select word textbox from word file to use as data."
        )]
        [DataMember(Name = "TextboxesWildcards", Order = 9, IsRequired = false)]
        public IEnumerable<string> TextboxesWildcards { get; set; }

        /// <summary>
        /// Row of the single cell read when LookupType is Cell outside Range mode. The default of 1
        /// is the first row, as in the help text's 1, 2, 3 numbering.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Row",
            HelpText = "Word row to use as mapping source (1, 2, 3,..).",
            DefaultValue = 1,
            Min = 0,Max = 1048576,
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value != 'Cell' }}"
        )]
        [DataMember(Name = "Row", Order = 11, IsRequired = false)]
        public int Row { get; set; } = 1;

        /// <summary>
        /// Has the same visibility as Row, and the two together address one cell; Row 2 with Column
        /// 3 names the third cell of the second row.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Column",
            HelpText = "Word column to use as mapping source (1, 2, 3,..).",
            DefaultValue = 1,
            Min = 0, Max = 1048576,
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value != 'Cell' } }"
        )]
        [DataMember(Name = "Column", Order = 12, IsRequired = false)]
        public int Column { get; set; } = 1;

        /// <summary>
        /// Top edge of the Range block, shown only in Range mode; its minimum is 1, unlike Row.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Start row",
            HelpText = "Start word row to use as mapping source (1, 2, 3,..).",
            DefaultValue = 1,
            Min = 1,
            Max = 1048576,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value == 'Range' } }"
        )]
        [DataMember(Name = "StartRow", Order = 13, IsRequired = false)]
        public int StartRow { get; set; } = 1;

        /// <summary>
        /// Left edge of the block. For example, StartRow 2 with StartColumn 1 starts one row down
        /// at the first column.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Start column",
            HelpText = "Start word column to use as mapping source (1, 2, 3,..).",
            DefaultValue = 1,
            Min = 1,
            Max = 1048576,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value == 'Range' } }"
        )]
        [DataMember(Name = "StartColumn", Order = 14, IsRequired = false)]
        public int StartColumn { get; set; } = 1;

        /// <summary>
        /// Nullable so that "not set" differs from every row number. It is null by default, which
        /// the help text describes as using all rows of the table.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Last row",
            HelpText = "End word row to use as mapping source (1, 2, 3,..). If not set all rows in the table will be used.",
            DefaultValue = null,
            Min = 1,
            Max = 1048576,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value == 'Range' } }"
        )]
        [DataMember(Name = "LastRow", Order = 15, IsRequired = false)]
        public int? LastRow { get; set; } = null;

        /// <summary>
        /// Same null rule for columns; StartColumn 2 with LastColumn 4 spans columns 2, 3 and 4.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Last column",
            HelpText = "End word column to use as mapping source (1, 2, 3,..). If not set all columns in the table will be used.",
            DefaultValue = null,
            Min = 1,
            Max = 1048576,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value == 'Range' } }"
        )]
        [DataMember(Name = "LastColumn", Order = 16, IsRequired = false)]
        public int? LastColumn { get; set; } = null;

        /// <summary>
        /// Shown only in Range mode with IsVertical false, and it is the value Increment returns in
        /// that case. For example, setting it to 2 gives an Increment of 2.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Columns for one object",
            HelpText = "Use multiple columns when creating or updating objects",
            DefaultValue = 1,
            Min = 1,
            Hidden = true,
            ShowWhen = ".parent{(._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value == 'Range' }) &&  ._children{ .key == 'IsVertical' && .value == false }}"
        )]
        [DataMember(Name = "ColumnsForOneObject", Order = 17, IsRequired = false)]
        public int ColumnsForOneObject { get; set; } = 1;

        /// <summary>
        /// The vertical counterpart, shown and returned by Increment only when IsVertical is true.
        /// </summary>
        [JsonConfIntegerEditor(
            Label = "Rows for one object",
            HelpText = "Use multiple rows when creating or updating objects",
            DefaultValue = 1,
            Min = 1,
            Hidden = true,
            ShowWhen = ".parent{(._children{ .key == 'ActionType' && .value == 'Range' } || ._children{ .key == 'LookupType' && .value == 'Range' }) &&  ._children{ .key == 'IsVertical' && .value == true }}"
        )]
        [DataMember(Name = "RowsForOneObject", Order = 18, IsRequired = false)]
        public int RowsForOneObject { get; set; } = 1;

        /// <summary>
        /// Overrides the inherited flag to give it this label and visibility. It is shown only in
        /// Range mode with LookupType Cell and defaults to false.
        /// </summary>
        [JsonConfEditor(
            Label = "Column names in first row",
            DefaultValue = false,
            Hidden = false,
            HideWhen = ".parent{._children{.key == 'ActionType' && .value != 'Range'} || ._children{.key == 'LookupType' && .value != 'Cell'}}"
        )]
        [DataMember(Name = "ColumnNamesInFirstRow", Order = 20, IsRequired = false)]
        public override bool ColumnNamesInFirstRow { get; set; } = false;

        /// <summary>
        /// Match conditions for vertical Range actions. The editor never shows this list and
        /// RowMatchTargetConfig together, because their ShowWhen tests need opposite IsVertical
        /// values even though the labels are identical. Per the help text, entries combine with OR
        /// and the conditions inside an entry combine with AND.
        /// </summary>
        [JsonConfEditor(
            Label = "Target search match conditions",
            ChildName = "Match condition",
            HelpText = "Define M-Files status field and property conditions to match existing object values with values from word.\n" +
            "Multiple match conditions are combined with OR operator. \nMultiple conditions inside match condition are combined with AND operator.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range'} && ._children{.key == 'IsVertical' && .value == true } }"
        )]
        [DataMember(Name = "ColumnMatchTargetConfig", Order = 41, IsRequired = false)]
        public IEnumerable<ColumnMatchTargetObjBy> ColumnMatchTargetConfig { get; set; }

        /// <summary>
        /// Same role for IsVertical false, using row-based entries. It has its own stored name, so
        /// switching IsVertical keeps both lists in the saved configuration.
        /// </summary>
        [JsonConfEditor(
            Label = "Target search match conditions",
            ChildName = "Match condition",
            HelpText = "Define M-Files status field and property conditions to match existing object values with values from word.\n" +
            "Multiple match conditions are combined with OR operator. \nMultiple conditions inside match condition are combined with AND operator.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range'} && ._children{.key == 'IsVertical' && .value == false } }"
        )]
        [DataMember(Name = "RowMatchTargetConfig", Order = 42, IsRequired = false)]
        public IEnumerable<RowMatchTargetObjBy> RowMatchTargetConfig { get; set; }

        /// <summary>
        /// Stored as "WordMappings" although the property is named WordMappingsConfig, so a rename
        /// must keep that Name; shown only in Range mode.
        /// </summary>
        [JsonConfEditor(
            Label = "Word mappings",
            ChildName = "Mapping",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ActionType' && .value == 'Range' } }"
        )]
        [DataMember(Name = "WordMappings", Order = 50, IsRequired = false)]
        public IEnumerable<Word2MFMapping> WordMappingsConfig { get; set; }

        #region Helpers

        /// <summary>
        /// Derived from ValueType, and IgnoreDataMember keeps it out of the stored configuration.
        /// </summary>
        [IgnoreDataMember]
        public MFIdentifier Property 
        {
            get
            {
                // ValueListItem and Object both give LookupProperty, SimpleValue gives
                // SimpleProperty, and any other ValueType gives null.
                switch (ValueType)
                {
                    case WordValueType.SimpleValue:
                        return this.SimpleProperty;
                    case WordValueType.ValueListItem:
                    case WordValueType.Object:
                        return this.LookupProperty;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Rows or columns that make up one object. For example, with IsVertical true,
        /// RowsForOneObject 3 and ColumnsForOneObject 2 give 3, and the column setting is ignored.
        /// </summary>
        [IgnoreDataMember]
        public int Increment 
        {
            get 
            {
                return this.IsVertical ? this.RowsForOneObject : this.ColumnsForOneObject;
            }
        }

        #endregion

    }
}
