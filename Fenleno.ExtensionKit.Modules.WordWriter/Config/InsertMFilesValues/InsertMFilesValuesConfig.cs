/*
 * Holds the settings for writing one M-Files value into a Word document and turns them into the
 * values the writer consumes. WordLookupType chooses which of the bookmark, textbox or table
 * fields names the target, and GetWordIdentifier and GetWordTarget both switch on it.
 * GetWordFormat switches on ValueType and, only for Lookup values, on the nested
 * MultiValueBehaviour. MultiValueBehaviour also turns a list of lookups into display strings
 * through Expand, applying its sort key, sort direction and first-or-all choice in that order.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Word;
using Fenleno.ExtensionKit.Modules.WordWriter.Exceptions;
using Fenleno.WordIntegration.Core.WordWriter;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.SectionEditor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues
{
    [DataContract]
    public class InsertMFilesValuesConfig
    {
        /// <summary>
        /// new WordLookupType() gives the type's default value, which is what an unconfigured
        /// instance returns from the getter; Bookmark as DefaultValue is a setting of the editor
        /// attribute.
        /// </summary>
        private WordLookupType _wordLookupType = new WordLookupType();
        [DataMember(Order = 1, Name = nameof(InsertMFilesValuesConfig.WordLookupType))]
        [JsonConfEditor(
            Label = "Word lookup type",
            DefaultValue = WordLookupType.Bookmark
        )]
        public WordLookupType WordLookupType
        {
            get
            {
                return this._wordLookupType;
            }
            set
            {
                this._wordLookupType = value;
            }
        }

        /// <summary>
        /// Returned by GetWordIdentifier when the lookup type is Bookmark, and shown in the editor
        /// only in that case.
        /// </summary>
        private string _WordBookmark = "";
        [DataMember(Order = 2, Name = nameof(InsertMFilesValuesConfig.WordBookmark))]
        [JsonConfEditor(
            Label = "Word bookmark",
            Hidden = true,
            HelpText = "Word bookmark name representation",
            ShowWhen = ".parent{._children{ .key == 'WordLookupType' && .value == 'Bookmark' }}"
        )]
        public string WordBookmark
        {
            get
            {
                return this._WordBookmark;
            }
            set
            {
                this._WordBookmark = value;
            }
        }

        /// <summary>
        /// Textbox counterpart of the bookmark field, matched against alternative text according to
        /// its help text; GetWordIdentifier returns it for Textbox.
        /// </summary>
        private string _WordTextbox = "";
        [DataMember(Order = 3, Name = nameof(InsertMFilesValuesConfig.WordTextbox))]
        [JsonConfEditor(
            Label = "Word textbox",
            Hidden = true,
            HelpText = "Word textbox alternative text representation",
            ShowWhen = ".parent{._children{ .key == 'WordLookupType' && .value == 'Textbox' }}"
        )]
        public string WordTextbox
        {
            get
            {
                return this._WordTextbox;
            }
            set
            {
                this._WordTextbox = value;
            }
        }

        /// <summary>
        /// Unlike the bookmark and textbox fields, this one is visible by default and is hidden
        /// through HideWhen whenever the lookup type is not Cell; GetWordIdentifier returns it for
        /// Cell.
        /// </summary>
        private string _WordTable = "";
        [DataMember(Order = 4, Name = nameof(InsertMFilesValuesConfig.WordTable))]
        [JsonConfEditor(
            Label = "Word table",
            Hidden = false,
            HelpText = "Word table alternative text representation",
            HideWhen = ".parent{._children{ .key == 'WordLookupType' && .value != 'Cell' }}"
        )]
        public string WordTable
        {
            get
            {
                return this._WordTable;
            }
            set
            {
                this._WordTable = value;
            }
        }

        /// <summary>
        /// 1-based, per the help text and Min = 1. GetWordIdentifier returns only the table name,
        /// so in this class the row and column are exposed only through WordRow and WordColumn.
        /// </summary>
        private int _WordRow = 1;
        [DataMember(Order = 5, Name = nameof(InsertMFilesValuesConfig.WordRow), IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Row",
            HelpText = "Word row to use as write target (1, 2, 3,..).",
            DefaultValue = 1,
            Min = 1,
            
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'WordLookupType' && .value != 'Cell' }}"
        )]
        public int WordRow
        {
            get
            {
                return this._WordRow;
            }
            set
            {
                this._WordRow = value;
            }
        }

        /// <summary>
        /// Follows the same rules as WordRow: it starts at 1 and is hidden unless the lookup type
        /// is Cell.
        /// </summary>
        private int _WordColumn = 1;
        [DataMember(Order = 6, Name = nameof(InsertMFilesValuesConfig.WordColumn), IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Column",
            HelpText = "Word column to use as write target (1, 2, 3,..).",
            DefaultValue = 1,
            Min = 1,
            
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'WordLookupType' && .value != 'Cell' }}"
        )]
        public int WordColumn
        {
            get
            {
                return this._WordColumn;
            }
            set
            {
                this._WordColumn = value;
            }
        }

        /// <summary>
        /// Serialized under the name Value; it has no initializer, so it is null until set.
        /// </summary>
        private string _cellValue;

        [DataMember(Order = 10, Name = "Value")]
        [JsonConfEditor(
                    Label = "Value",
                    ClearOnCopy = false,
                    IsRequired = false,
                    TypeEditor = "placeholderText",
                    Hidden = false,
                    HelpText = "Define value to write in word file."
                )]
        public string CellValue
        {
            get
            {
                return this._cellValue;
            }
            set
            {
                _cellValue = value;
            }
        }

        /// <summary>
        /// Typed with the fully qualified name of this namespace's ValueType; unset, it holds that
        /// type's default value.
        /// </summary>
        private ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues.ValueType _valueType;

        [DataMember(Order = 11, Name = nameof(InsertMFilesValuesConfig.ValueType))]
        [JsonConfEditor(
            Label = "Value type",
            HelpText = "Select how placeholder is represented."
        )]
        public ValueType ValueType
        {
            get
            {
                return _valueType;
            }
            set
            {
                _valueType = value;
            }
        }

        /// <summary>
        /// Initialized to a fresh instance so that GetWordFormat can read MultiValueItemsInsertAs
        /// on an unconfigured object without a null check. The editor shows it only when ValueType
        /// is Lookup.
        /// </summary>
        private MultiValueBehaviour _multiValueBehaviour = new MultiValueBehaviour();

        [DataMember(Order = 12, Name = nameof(InsertMFilesValuesConfig.MultiValueBehaviour))]
        [JsonConfEditor(
            Label = "Multi-select value behaviour",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ValueType' && .value == 'Lookup' }}"
        )]
        public MultiValueBehaviour MultiValueBehaviour
        {
            get
            {
                return _multiValueBehaviour;
            }
            set
            {
                _multiValueBehaviour = value;
            }
        }

        /// <summary>
        /// Returns the name used to find the target in the document: the bookmark name, the textbox
        /// text or the table title. Any lookup type outside these three throws WordWriterException,
        /// with the offending value in its message.
        /// </summary>
        public string GetWordIdentifier()
        {
            switch (this.WordLookupType)
            {
                case WordLookupType.Bookmark:
                    return this.WordBookmark;
                case WordLookupType.Textbox:
                    return this.WordTextbox;
                case WordLookupType.Cell:
                    return this.WordTable;
                default:
                    throw new WordWriterException($"Invalid word identifier type {WordLookupType}.");
            }
        }

        /// <summary>
        /// Uses the same three-way mapping as GetWordIdentifier, but to the writer's WordTarget
        /// enum. Keep the two switches in step when a lookup type is added, since an unmatched
        /// value throws here too.
        /// </summary>
        public WordTarget GetWordTarget()
        {
            switch (this.WordLookupType)
            {
                case WordLookupType.Bookmark:
                    return WordTarget.Bookmark;
                case WordLookupType.Textbox:
                    return WordTarget.Textbox;
                case WordLookupType.Cell:
                    return WordTarget.Cell;
                default:
                    throw new WordWriterException($"Invalid word lookup type {WordLookupType}.");
            }
        }

        /// <summary>
        /// Only a Lookup value type consults the multi-value settings; every other value type falls
        /// to default and is written as SimpleWordDocument. For Lookup, each
        /// MultiValueItemsInsertAs option maps one-to-one to a WordFormat, for example NumberedList
        /// gives WordFormat.NumberedList, and an unknown option throws WordWriterException.
        /// </summary>
        public WordFormat GetWordFormat()
        {
            switch (this.ValueType)
            {
                case Config.InsertMFilesValues.ValueType.Lookup:
                    switch (this.MultiValueBehaviour.MultiValueItemsInsertAs)
                    {
                        case MultiValueItemsInsertAs.SimpleValue:
                            return WordFormat.SimpleWordDocument;
                        case MultiValueItemsInsertAs.HorizontalTable:
                            return WordFormat.HorizontalTable;
                        case MultiValueItemsInsertAs.VerticalTable:
                            return WordFormat.VerticalTable;
                        case MultiValueItemsInsertAs.UnorderedList:
                            return WordFormat.UnorderedList;
                        case MultiValueItemsInsertAs.NumberedList:
                            return WordFormat.NumberedList;
                        default:
                            throw new WordWriterException($"Invalid multi value insert as {this.MultiValueBehaviour.MultiValueItemsInsertAs}.");
                    }
                default:
                    return WordFormat.SimpleWordDocument;
            }

        }
    }

    /// <summary>
    /// Options for multi-select lookups: output format, how many values, sort key and sort
    /// direction. The defaults are HorizontalTable, All, ByName and Ascending, each matching its
    /// editor DefaultValue.
    /// </summary>
    [DataContract]
    public class MultiValueBehaviour
    {
        private MultiValueItemsInsertAs _multiValueItemsInsertAs = MultiValueItemsInsertAs.HorizontalTable;

        [DataMember(Order = 1, Name = nameof(MultiValueItemsInsertAs))]
        [JsonConfEditor(
            Label = "Multi-select lookup insert format",
            HelpText = "Choose how multi-select lookup will be represented in word file",
            DefaultValue = MultiValueItemsInsertAs.HorizontalTable)]
        public MultiValueItemsInsertAs MultiValueItemsInsertAs
        {
            get
            {
                return _multiValueItemsInsertAs;
            }
            set
            {
                _multiValueItemsInsertAs = value;
            }
        }

        private MultiValueInsert _multiValueInsert = MultiValueInsert.All;

        [DataMember(Order = 2, Name = nameof(MultiValueInsert))]
        [JsonConfEditor(
            Label = "Multi-select lookup insert quantity",
            HelpText = "Choose first or all values of multi-select lookup",
            DefaultValue = MultiValueInsert.All)]
        public MultiValueInsert MultiValueInsert
        {
            get
            {
                return _multiValueInsert;
            }
            set
            {
                _multiValueInsert = value;
            }
        }

        private MultiValueItemsSort _multiValueItemsSort = MultiValueItemsSort.ByName;

        /// <summary>
        /// HOW TO SORT
        /// </summary>
        [DataMember(Order = 3, Name = nameof(MultiValueItemsSort))]
        [JsonConfEditor(
            Label = "Multi-select lookup item sort by",
            HelpText = "Choose value representation of multi-select lookup values",
            DefaultValue = MultiValueItemsSort.ByName)]
        public MultiValueItemsSort MultiValueItemsSort
        {
            get
            {
                return _multiValueItemsSort;
            }
            set
            {
                _multiValueItemsSort = value;
            }
        }

        private SortType _multiValueItemsSortDirection = SortType.Ascending;

        /// <summary>
        /// WHICH DIRECTION TO SORT
        /// </summary>
        [DataMember(Order = 4, Name = nameof(MultiValueItemsSortDirection))]
        [JsonConfEditor(
            Label = "Multi-select lookup item sort direction",
            HelpText = "Sort direction of multi-select lookup values",
            DefaultValue = SortType.Ascending)]
        public SortType MultiValueItemsSortDirection
        {
            get
            {
                return _multiValueItemsSortDirection;
            }
            set
            {
                _multiValueItemsSortDirection = value;
            }
        }

        /// <summary>
        /// Turns lookups into their display strings, sorted and optionally cut to the first. An
        /// empty list returns an empty sequence before any sorting, and a null list throws from
        /// Any. Example: lookups named Beta and Alpha with ByName, Ascending and First give a
        /// one-element sequence holding Alpha; with All they give Alpha, Beta.
        /// </summary>
        public IEnumerable<string> Expand(List<MFilesAPI.Lookup> typedValues)
        {
            if(typedValues.Any() == false)
            {
                return Enumerable.Empty<string>();
            }

            IEnumerable<string> result = null;
            // Every direction other than Ascending sorts descending.
            switch (this.MultiValueItemsSortDirection)
            {
                case SortType.Ascending:
                    // Ascending branch: any sort key other than ById falls back to ordering by
                    // display value, the same as ByName.
                    switch (this.MultiValueItemsSort)
                    {
                        case MultiValueItemsSort.ByName:
                            result = typedValues.OrderBy(t => t?.DisplayValue)
                                .Select(t => t?.DisplayValue)
                                .ToList();
                            break;
                        case MultiValueItemsSort.ById:
                            // ById orders by DisplayID but still selects DisplayValue, so the
                            // output holds names arranged in ID order.
                            result = typedValues.OrderBy(t => t?.DisplayID)
                                .Select(t => t?.DisplayValue)
                                .ToList();
                            break;
                        default:
                            result = typedValues.OrderBy(t => t?.DisplayValue)
                                .Select(t => t?.DisplayValue)
                                .ToList();
                            break;
                    }
                    break;
                default:
                    // Descending branch, mirroring the ascending one with OrderByDescending;
                    // unknown sort keys again fall back to the display value.
                    switch (this.MultiValueItemsSort)
                    {
                        case MultiValueItemsSort.ByName:
                            result = typedValues.OrderByDescending(t => t?.DisplayValue)
                                .Select(t => t?.DisplayValue)
                                .ToList();
                            break;
                        case MultiValueItemsSort.ById:
                            result = typedValues.OrderByDescending(t => t.DisplayID)
                                .Select(t => t.DisplayValue)
                                .ToList();
                            break;
                        default:
                            result = typedValues.OrderByDescending(t => t?.DisplayValue)
                                .Select(t => t?.DisplayValue)
                                .ToList();
                            break;
                    }
                    break;
            }

            // Applied after sorting, so First means the first value in the chosen order, not in
            // the input order. Because the list is non-empty here, the array always has one
            // element, which is null only when that lookup or its DisplayValue is null. Any other
            // setting returns the whole sorted list.
            switch (this.MultiValueInsert)
            {
                case MultiValueInsert.First:
                    return new[] { result.FirstOrDefault() };
                default:
                    return result;
            }
        }
    }
}
