using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Word;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles
{
    /// <summary>
    /// Word to MF mapping properties
    /// </summary>
    [DataContract]
    public class Word2MFMapping
    {
        /// <summary>
        /// Source for word mapping
        /// </summary>
        [DataMember(Order = 1, Name = "WordMappingSource")]
        [JsonConfEditor(Label = "Word mapping source", DefaultValue = WordMappingSource.FromData, HelpText = "FromData - data from table / bookmark / textbox will be used in mapping\nFromHeader - data from table header will be used, available only if table data is sourced\nFromSourceName - source name will be used for setting property (table name, bookmark name, textbox alt text)")]
        public WordMappingSource WordMappingSource { get; set; }

        /// <summary>
        /// Word row to use as mapping source
        /// </summary>
        [DataMember(Order = 2, Name = "WordRow")]
        [JsonConfIntegerEditor(Label = "Word row",
            HelpText = "Word row to use as mapping source (1, 2, 3,..).",
            HideWhen = ".parent{._children{.key == 'WordMappingSource' && .value != 'FromData' } }")]
        public int WordRow { get; set; }

        /// <summary>
        /// Word column to use as mapping source
        /// </summary>
        [DataMember(Order = 3, Name = "WordColumn")]
        [JsonConfIntegerEditor(Label = "Word column", HelpText = "Word column to use as mapping source (1, 2, 3,..).",
            HideWhen = ".parent{._children{.key == 'WordMappingSource' && .value != 'FromData' } }")]
        public int WordColumn { get; set; }

        /// <summary>
        /// Index of header
        /// </summary>
        [DataMember(Order = 4, Name = "HeaderIndex")]
        [JsonConfIntegerEditor(Label = "Header index", Min = 1, HelpText = "Header index (1, 2, 3,..). Index for value used by indexing header row or column.",
            ShowWhen = ".parent{._children{.key == 'WordMappingSource' && .value == 'FromHeader' } }", Hidden = true)]
        public int HeaderIndex { get; set; }

        /// <summary>
        /// Mapping result value type
        /// </summary>
        [DataMember(Order = 5, Name = "MappingValueType")]
        [JsonConfEditor(Label = "Mapping type", DefaultValue = WordValueType.SimpleValue, HelpText = "Type of property value to set.")]
        public WordValueType MappingValueType { get; set; }

        /// <summary>
        /// Value kind
        /// </summary>
        [DataMember(Order = 6, Name = "ValueKind")]
        [JsonConfEditor(Label ="Cell value kind", HelpText = "Kind of value in cell.", DefaultValue = ResultKind.Text)]
        public ResultKind ValueKind { get; set; }

        /// <summary>
        /// Format to use when parsing number or datetime value
        /// </summary>
        [DataMember(Order = 7, Name = "ValueCulture")]
        [JsonConfEditor(Label = "Value culture", HelpText = "Value culture", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ValueKind' && (.value == 'Date' || .value == 'Number') }")]
        public string ValueCulture { get; set; }

        /// <summary>
        /// Format to use when parsing number or datetime value
        /// </summary>
        [DataMember(Order = 8, Name = "ValueFormat")]
        [JsonConfEditor(Label = "Date value format", HelpText = "Date value format", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ValueKind' && .value == 'Date' }")]
        public string ResultFormat { get; set; }

        /// <summary>
        /// How to map result of object lookup property
        /// </summary>
        [DataMember(Order = 9, Name = "MapObjectLookupBy")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ObjectLookupResultTypeExt.ObjectID, Hidden = true, Label = "Map Object lookup by", ShowWhen = ".parent._children{.key == 'MappingValueType' && (.value == 'Object') }", HelpText = "How to map result of object lookup property.")]
        public ObjectLookupResultTypeExt MapObjectLookupBy { get; set; }

        /// <summary>
        /// How to map result of value list lookup property
        /// </summary>
        [DataMember(Order = 10, Name = "MapValueListLookupBy")]
        [JsonConfEditor(IsRequired = false, Hidden = true, DefaultValue = ValueListLookupResultType.ValueListItemID, Label = "Map Value list lookup by", ShowWhen = ".parent._children{.key == 'MappingValueType' && (.value == 'ValueListItem') }", HelpText = "How to map result of value list lookup property.")]
        public ValueListLookupResultType MapValueListLookupBy { get; set; }

        /// <summary>
        /// Object type of results
        /// </summary>
        [DataMember(Order = 11, Name = "MappingObjectType")]
        [MFObjType(Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Result M-Files object type", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MappingValueType' && .value == 'Object' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}", HelpText = "Object type of results.")]
        public MFIdentifier MappingObjectType { get; set; }

        /// <summary>
        /// Object class of results
        /// </summary>
        [DataMember(Order = 12, Name = "MappingObjectClass")]
        [MFClass(Required = false, AllowEmpty = true)]
        [MFSubstructureReference(Label = "Result M-Files object class", Hidden = true, FilterReferencePath = ".parent._children{.key == 'MappingObjectType' }", ShowWhen = ".parent{ ._children{ .key == 'MappingValueType' && .value == 'Object' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}", HelpText = "Object class of results.")]
        [JsonConfEditor(IsRequired = false)]
        public MFIdentifier MappingObjectClass { get; set; }

        /// <summary>
        /// Object property of results
        /// </summary>
        [DataMember(Order = 13, Name = "ResultObjectProperty")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Result M-Files object property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MappingValueType' && .value == 'Object' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectProperty' }}", HelpText = "Object property of results.")]
        public MFIdentifier ResultObjectProperty { get; set; } = new MFIdentifier();

        /// <summary>
        /// Value delimiter
        /// </summary>
        [DataMember(Order = 14, Name = "MappingDelimiter")]
        [JsonConfEditor(Label="Delimiter", HelpText = "Lookup values delimiter.", DefaultValue = ";", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MappingValueType' && .value == 'ValueListItem' } || ._children{ .key == 'MappingValueType' && .value == 'Object' }}")]
        public string MappingDelimiter { get; set; } = ";";

        /// <summary>
        /// Create lookup value if it doesn't exist
        /// </summary>
        [DataMember(Order = 15, Name = "MappingCreateIfNotExists")]
        [JsonConfEditor(Label = "Create if doesn't exist", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'MappingValueType' && (.value == 'Object' || .value == 'ValueListItem') } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' } || ._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' }}", HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.", IsRequired = false, DefaultValue = false)]
        public bool MappingCreateIfNotExists { get; set; }

        /// <summary>
        /// Object search timeout
        /// </summary>
        [DataMember(Order = 16, Name = "SearchTimeout")]
        [JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false, HelpText = "Search timeout in seconds.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}")]
        public int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// Property to set
        /// </summary>
        [DataMember(Order = 17, Name = "Property")]
        [JsonConfEditor(Label = "Property", HelpText = "Property to set.")]
        [MFPropertyDef(Required = false)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
