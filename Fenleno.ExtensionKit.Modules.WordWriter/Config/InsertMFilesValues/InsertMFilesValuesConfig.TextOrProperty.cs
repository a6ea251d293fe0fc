/*
 * Describes one value to write at a Word bookmark: either literal text or the value of an M-Files
 * property. The editor uses ShowWhen rules on the ValueType field to switch which fields appear.
 * Text shows only the Text field, while Lookup reveals the property selector and the multi-value
 * options. Those options are nullable, so an entry that does not use them deserializes with them
 * left null.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues
{
    /// <summary>
    /// Each instance is one bookmark entry within an InsertMFilesValuesSettingsConfig list.
    /// </summary>
    [DataContract]
    public class InsertMFilesValuesConfig
    {
        /// <summary>
        /// Names the target bookmark in the Word file. The default is an empty string.
        /// </summary>
        [DataMember(Order = 0, Name = "WordBookmark")]
        [JsonConfEditor(
            Label = "Word bookmark",
            HelpText = "Word bookmark name representation")]
        public string WordBookmark { get; set; } = "";

        /// <summary>
        /// Picks the branch for the whole entry. It defaults to Text, so a new entry shows the Text
        /// field first.
        /// </summary>
        [DataMember(Order = 1, Name = "ValueType")]
        [JsonConfListEditor(
            Label = "Value type",
            HelpText = "Value type",
            DefaultValue = ValueType.Text)]
        public ValueType ValueType { get; set; } = ValueType.Text;

        /// <summary>
        /// Used only when ValueType is Text, and shown only in that case. It has no initializer, so
        /// it is null until set.
        /// </summary>
        [DataMember(Order = 2, Name = "Text", IsRequired = false)]
        [JsonConfTextEditor(
            Label = "Text",
            HelpText = "Text which will be inserted at bookmark",
            DefaultValue = null,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Text' }")]
        public string Text { get; set; }

        /// <summary>
        /// Shown only for Lookup, where it selects the property whose value is written. It is null
        /// when unset.
        /// </summary>
        [DataMember(Order = 3, Name = "Property", IsRequired = false)]
        [JsonConfEditor(
           Label = "Property",
           ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' }",
           HelpText = "Property which value will be inserted at bookmark")]
        public PropertySelector Property { get; set; }

        /// <summary>
        /// Chooses whether the first value or all values of a multi-value property are inserted.
        /// Null means no choice was made.
        /// </summary>
        [DataMember(Order = 4, Name = "MultiValueInsert", IsRequired = false)]
        [JsonConfListEditor(
            Label = "Insert from multi-value property",
            HelpText = "Insert Multi-Value Property.",
            DefaultValue = null,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' }")]
        public MultiValueInsert? MultiValueInsert { get; set; }

        /// <summary>
        /// Shown for Lookup, and picks the layout of the inserted items. The chosen value also
        /// controls whether the two heading fields below are shown.
        /// </summary>
        [DataMember(Order = 5, Name = "MultiValueItemsInsertAs", IsRequired = false)]
        [JsonConfListEditor(
            Label = "Insert multi-value items as",
            HelpText = "Insert multi-value items as.",
            DefaultValue = null,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' }")]
        public MultiValueItemsInsertAs? MultiValueItemsInsertAs { get; set; }

        /// <summary>
        /// Visible only for Lookup. It is nullable and left null when no option is selected.
        /// </summary>
        [DataMember(Order = 6, Name = "MultiValueItemsInsertFor", IsRequired = false)]
        [JsonConfCheckBoxEditor(
            Label = "Insert items for",
            HelpText = "Insert items for.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' }")]
        public ItemsInsert? MultiValueItemsInsertFor { get; set; }

        /// <summary>
        /// Visible only for Lookup. It chooses ordering by id or by name, and null means no
        /// ordering was chosen.
        /// </summary>
        [DataMember(Order = 7, Name = "MultiValueItemsSort", IsRequired = false)]
        [JsonConfListEditor(
            Label = "Sort by",
            HelpText = "Sort by.",
            DefaultValue = null,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' }")]
        public MultiValueItemsSort? MultiValueItemsSort { get; set; }

        /// <summary>
        /// The nested ShowWhen rule requires ValueType Lookup and rules out SimpleValue,
        /// UnorderedList and NumberedList. Of the five layouts, that leaves only HorizontalTable
        /// and VerticalTable. For example, choosing VerticalTable shows this checkbox, while
        /// NumberedList hides it.
        /// </summary>
        [DataMember(Order = 8, Name = "MultiValueHeading", IsRequired = false)]
        [JsonConfCheckBoxEditor(
            Label = "Insert heading",
            HelpText = "Insert heading.",
            DefaultValue = null,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' && .parent._children{.key == 'MultiValueItemsInsertAs' && .value != 'SimpleValue' && .value != 'UnorderedList' && .value != 'NumberedList' }}")]
        public bool? MultiValueHeading { get; set; }

        /// <summary>
        /// Holds the heading text and uses the same table-only visibility rule as
        /// MultiValueHeading. It is null when unset.
        /// </summary>
        [DataMember(Order = 9, Name = "MultiValueItemsInsertAsHeading", IsRequired = false)]
        [JsonConfTextEditor(
            Label = "Heading",
            HelpText = "Heading.",
            DefaultValue = null,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ValueType' && .value == 'Lookup' && .parent._children{.key == 'MultiValueItemsInsertAs' && .value != 'SimpleValue' && .value != 'UnorderedList' && .value != 'NumberedList' }}")]
        public string MultiValueItemsInsertAsHeading { get; set; }
    }

    /// <summary>
    /// The member names are the strings that the ShowWhen expressions test ('Text', 'Lookup'), so
    /// renaming a member breaks those rules.
    /// </summary>
    public enum ValueType
    {
        Text,
        Lookup
    }

    /// <summary>
    /// First takes one value of a multi-value property, and All takes every value.
    /// </summary>
    public enum MultiValueInsert
    {
        First,
        All
    }

    /// <summary>
    /// The ShowWhen rules of the heading fields refer to these names, so only the two table layouts
    /// offer a heading.
    /// </summary>
    public enum MultiValueItemsInsertAs
    {
        SimpleValue,
        HorizontalTable,
        VerticalTable,
        UnorderedList,
        NumberedList
    }

    /// <summary>
    /// The two orderings available for multi-value items: by id or by name.
    /// </summary>
    public enum MultiValueItemsSort
    {
        ById,
        ByName
    }
}
