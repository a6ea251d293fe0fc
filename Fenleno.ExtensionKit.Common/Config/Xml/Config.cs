/*
 * Data-contract settings for copying values and files from an XML document onto vault objects,
 * edited through the JsonConfEditor attributes. SetPropertiesAndFiles groups property targets and
 * File entries. Each File locates content with an XPath and takes its filename from one of two
 * mutually exclusive fields chosen by FilenameType. StatusFieldProperty is a property target that
 * matches XML data to objects either by status field or by a chosen property.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Placeholders;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

#pragma warning disable 1591

namespace Fenleno.ExtensionKit.Common.Config.Xml
{
    /// <summary>
    /// NameMember points at the serialized key "Label", so each entry in the editor list is titled
    /// with the Name value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Label")]
    public class File
    {

        [DataMember(Name = "Label", Order = 0)]
        [TextEditor(IsRequired = false, HelpText = "Unique set file action name.")]
        public string Name { get; set; }

        /// <summary>
        /// Shown only when FilenameType is Static or Dynamic; it shares Order 4 with FilenameXPath
        /// because the editor shows just one of the two at a time.
        /// </summary>
        [DataMember(Name = "Filename", Order = 4)]
        [JsonConfEditor(Label = "Filename expression", IsRequired = false, Hidden = true, 
            ShowWhen = ".parent{ ._children{ .key == 'FilenameType' && (.value == 'Static' || .value == 'Dynamic') } }",
            HelpText = "Filename expression returning filename and file extension.\n"
            + "When left empty and UpdateFile is set to true, the first file on the object will be updated.")]
        public EkPlaceholderText Filename { get; set; }

        [DataMember(Name = "FileRepresentation", Order = 1)]
        [JsonConfEditor(Label = "File representation", HelpText = "Representation of file extracted from Xml file.")]
        public FileRepresentation FileRepresentation { get; set; }

        [DataMember(Name = "FileXPath", Order = 2)]
        [JsonConfEditor(Label = "File XPath expression", IsRequired = false, HelpText = "XPath expression returning file.")]
        public EkPlaceholderText FileXPath { get; set; }

        /// <summary>
        /// This value drives the ShowWhen conditions of the filename, MIME inference and MIME XPath
        /// fields below.
        /// </summary>
        [DataMember(Name = "FilenameType", Order = 3)]
        [JsonConfEditor(Label = "Filename expression type", IsRequired = false, HelpText = "Choose type of filename expression.")]
        public XmlFilenameType FilenameType { get; set; }

        /// <summary>
        /// Counterpart of Filename for the XPath filename type; it is hidden for Static and Dynamic
        /// types.
        /// </summary>
        [DataMember(Name = "FilenameXPath", Order = 4)]
        [JsonConfEditor(Label = "Filename XPath expression", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'FilenameType' && .value == 'XPath' } }",
            HelpText = "XPath expression returning filename and file extension.\n"
            + "When left empty and UpdateFile is set to true, the first file on the object will be updated.")]
        public EkPlaceholderText FilenameXPath { get; set; }

        /// <summary>
        /// Visible only for the XPath filename type, and it in turn controls whether MimeTypeXPath
        /// is shown.
        /// </summary>
        [DataMember(Name = "InferFileExtension", Order = 5)]
        [JsonConfEditor(IsRequired = false, Label = "Infer file extension from MIME type", DefaultValue = false,
            HelpText = "When set to true, the system will try to determine the file extension from the MIME type if no extension is provided in the Filename expression.\r",
            Hidden = true, ShowWhen = ".parent{._children{.key == 'FilenameType' && .value == 'XPath' } }")]
        public bool InferFileExtension { get; set; }

        /// <summary>
        /// The editor shows this only when both conditions hold: FilenameType is XPath and
        /// InferFileExtension is true.
        /// </summary>
        [DataMember(Name = "MimeTypeXPath", Order = 6)]
        [JsonConfEditor(Label = "Mime type XPath expression", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'FilenameType' && .value == 'XPath' } && ._children{ .key == 'InferFileExtension' && .value == true } }",
            HelpText = "XPath expression returning file extension from Mime type if exists.\n"
            + "When Filename XPath expression holds filename and extension this setting will be ignored if set.")]
        public EkPlaceholderText MimeTypeXPath { get; set; }

        /// <summary>
        /// Not tied to FilenameType, so it is always visible. The help texts of both filename
        /// fields describe how it combines with an empty filename.
        /// </summary>
        [DataMember(Name = "UpdateFile", Order = 7)]
        [JsonConfEditor(IsRequired = false, Label = "Update file content", DefaultValue = false,
            HelpText = "Update file content if file already exists.", Hidden = false)]
        public bool UpdateFile { get; set; }
    }

    /// <summary>
    /// Both collections start as empty lists, so a new instance can be enumerated without a null
    /// check.
    /// </summary>
    [DataContract]
    public class SetPropertiesAndFiles
    {
        [DataMember(Name = "SetProperties", Order = 1)]
        [JsonConfEditor( Label = "Set properties", HelpText = "Set static properties or from Xml file." )]
        public IEnumerable<TargetProperty> SetProperties { get; set; } = new List<TargetProperty>();

        [DataMember(Name = "SaveFiles", Order = 2)]
        [JsonConfEditor( Label = "Set files", HelpText = "Set files from Xml file.")]
        public IEnumerable<File> SaveFiles { get; set; } = new List<File>();

        /// <summary>
        /// The editor reveals this only when the SaveFiles value is not 'null', so it is offered
        /// only alongside file settings.
        /// </summary>
        [DataMember(Name = "ConvertToSfd", Order = 3)]
        [JsonConfEditor(IsRequired = false, Label = "Convert object to single-file document", 
            DefaultValue = false, HelpText = "Convert document type object to single-file document. \n"
            + "When set to true, the object will be converted to single-file document if it contains only one file.",
            Hidden = true, ShowWhen = ".parent{._children{.key == 'SaveFiles' && .value != 'null' }}")]
        public bool ConvertToSfd { get; set; }
    }

    /// <summary>
    /// Overrides inherited members to set their serialized keys and editor behaviour for this
    /// target kind.
    /// </summary>
    [DataContract]
    public class StatusFieldProperty : TargetProperty
    {
        /// <summary>
        /// Serialized under "Label" rather than "Name", matching the File entries above.
        /// </summary>
        [DataMember(Name ="Label", Order = 0)]
        [TextEditor(IsRequired = false, HelpText = "Unique condition name.")]
        public override string Name { get; set; }

        /// <summary>
        /// Defaults to true and is hidden, so for this target kind the value comes from the XML
        /// file without the user choosing it.
        /// </summary>
        [DataMember(Name = "SetFromXml", Order = 1)]
        [JsonConfEditor(Label = "Set property from Xml file", Hidden = true, DefaultValue = true)]
        public override bool SetFromXml { get; set; } = true;

        [DataMember(Name = "Field", Order = 1)]
        [JsonConfEditor(IsRequired = true, HelpText = "Status field or property condition. \n" +
            "Choose whether you want to match data from Xml file with target objects by status field or by property.")]
        public StatusFieldTypeExt Field { get; set; }

        /// <summary>
        /// Visible only when Field is Property. It starts as an empty MFIdentifier rather than
        /// null, and the property picker allows an empty choice.
        /// </summary>
        [DataMember(Name ="Property", Order = 23)]
        [JsonConfEditor(Label = "Property", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Property' }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
