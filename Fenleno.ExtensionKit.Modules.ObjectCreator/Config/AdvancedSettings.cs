/*
 * Holds optional iterator settings for one new-object definition. IteratorProperty names a
 * multi-select lookup on the source, and the other two name where each created object records its
 * current item and its position. The editor shows the item and index selectors only once an
 * iterator property is chosen.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    public class AdvancedSettings
    {
        /// <summary>
        /// Only multi-select lookups are accepted here. The null default means no iteration.
        /// </summary>
        [DataMember(Order = 1, Name = "IteratorProperty")]
        [JsonConfEditor(Label = "Iterator property", HelpText = "Property on source to use as iterator for creating new objects. For example, if Assigned to is used as iterator, new object will be created for each assignee.")]
        [MFPropertyDef(Required = false, AllowEmpty = true, Datatypes = new[] { MFDataType.MFDatatypeMultiSelectLookup })]
        public MFIdentifier IteratorProperty { get; set; } = null;

        [DataMember(Order = 2, Name = "IteratorItemProperty")]
        [MFPropertyDef(Required = false, AllowEmpty = true, Datatypes = new[] { MFDataType.MFDatatypeMultiSelectLookup, MFDataType.MFDatatypeLookup })]
        [JsonConfEditor(HelpText = "Property on new object that will store current iterator item.", Label = "Iterator item property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'IteratorProperty' && .value != 'null' } }")]
        public MFIdentifier IteratorItemProperty { get; set; } = null;

        /// <summary>
        /// Accepts integer or 64-bit integer properties. Per the help text numbering starts at 1,
        /// so with three assignees the stored indexes are 1, 2 and 3.
        /// </summary>
        [DataMember(Order = 3, Name = "IteratorIndexProperty")]
        [MFPropertyDef(Required = false, AllowEmpty = true, Datatypes = new[] { MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64 })]
        [JsonConfEditor(HelpText = "Property on new object that will store index of current iterator item. Index numbering starts at 1.", Label = "Iterator index property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'IteratorProperty' && .value != 'null' } }")]
        public MFIdentifier IteratorIndexProperty { get; set; } = null;

    }
}
