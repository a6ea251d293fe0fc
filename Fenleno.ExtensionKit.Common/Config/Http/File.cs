/*
 * Describes how a file is pulled out of an HTTP response. The response type picks how the response
 * is read, and for multipart responses a zero based part and that part's own type narrow it
 * further. File content is located by a JsonPath or XPath expression, and the filename comes from
 * a JsonPath, XPath or plain filename expression chosen through JsonFilenameType. No code links
 * these fields to each other. The only coupling is the ShowWhen expressions, which let the editor
 * show a field only when the ResponseType, MultipartResponseType and JsonFilenameType values that
 * give it meaning are selected.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    [DataContract]
    public class File
    {
        [DataMember(Order = 0, Name = "ResponseType")]
        [JsonConfEditor(Label = "Response type", HelpText = "Response transformation of HTTP response in order to extract data that will be saved as file.")]
        public FileResponseType FileResponseType { get; set; }

        /// <summary>
        /// Zero based, so a value of 1 selects the second part of a multipart response. It is shown
        /// only when ResponseType is Multipart, and its default of 0 selects the first part.
        /// </summary>
        [DataMember(Order = 1, Name = "Part")]
        [JsonConfEditor(Label = "Part", DefaultValue = 0, Hidden = true, ShowWhen = ".parent._children{.key == 'ResponseType' && .value == 'Multipart' }", 
            HelpText = "Define zero based part of the multipart response, that contains file.")]
        public int Part { get; set; }

        /// <summary>
        /// Tells how the selected part is read. Its value feeds the ShowWhen checks of
        /// FileRepresentation, FileJsonPath, JsonFilenameType, FilenameJsonPath and Filename.
        /// </summary>
        [DataMember(Order = 2, Name = "MultipartResponseType")]
        [JsonConfEditor(Label = "File part response type", Hidden = true, ShowWhen = ".parent._children{.key == 'ResponseType' && .value == 'Multipart' }", 
            HelpText = "Response type of the part that contains file.")]
        public MultipartResponseType MultipartResponseType { get; set; }

        /// <summary>
        /// The condition lists the Json, Xml and Multipart response types, and limits the Multipart
        /// case further to parts of type Json or String.
        /// </summary>
        [DataMember(Order = 3, Name = "FileRepresentation")]
        [JsonConfEditor(Label = "File representation", Hidden = true, ShowWhen = ".parent{._children{.key == 'ResponseType' && .value == 'Json' } || " +
            "._children{.key == 'ResponseType' && .value == 'Xml' } || " +
            "._children{.key == 'ResponseType' && .value == 'Multipart' } && (" +
            "._children{.key == 'MultipartResponseType' && .value == 'Json' } || " +
            "._children{.key == 'MultipartResponseType' && .value == 'String' } " +
            ") }",
            HelpText = "Representation of file extracted from response.")]
        public FileRepresentation FileRepresentation { get; set; }

        /// <summary>
        /// FileJsonPath and FileXPath share Order 4, and their ShowWhen conditions exclude each
        /// other, so at most one is visible. JsonPath is shown for Json responses and for Json
        /// parts of a Multipart response, and XPath for Xml responses.
        /// </summary>
        [DataMember(Order = 4, Name = "FileJsonPath")]
        [JsonConfEditor(Label = "File JsonPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResponseType' && .value == 'Json' } || " +
            "._children{.key == 'ResponseType' && .value == 'Multipart' } && " +
            "._children{.key == 'MultipartResponseType' && .value == 'Json' } }",
            HelpText = "JsonPath expression returning file.")]
        public string FileJsonPath { get; set; }

        [DataMember(Order = 4, Name = "FileXPath")]
        [JsonConfEditor(Label = "File XPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResponseType' && .value == 'Xml' }}",
            HelpText = "XPath expression returning file.")]
        public string FileXPath { get; set; }

        /// <summary>
        /// Despite its name, this choice also applies to Xml responses. The values the editor
        /// checks are JsonPath, XPath, Static and Dynamic, and they pick which of FilenameJsonPath,
        /// FilenameXPath or Filename is shown.
        /// </summary>
        [DataMember(Order = 5, Name = "JsonFilenameType")]
        [JsonConfEditor(Label = "Filename expression type", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResponseType' && .value == 'Json'} || " +
            "._children{.key == 'ResponseType' && .value == 'Xml'} || " +
            "(._children{.key == 'ResponseType' && .value == 'Multipart' } && " +
            "._children{.key == 'MultipartResponseType' && .value == 'Json' } ) }",
            HelpText = "Choose type of filename expression.")]
        public FilenameType JsonFilenameType { get; set; }

        /// <summary>
        /// Shown when JsonFilenameType is JsonPath, for a Json response or for a Multipart response
        /// with a Json part. It shares Order 6 with FilenameXPath, which needs an Xml response
        /// instead.
        /// </summary>
        [DataMember(Order = 6, Name = "FilenameJsonPath")]
        [JsonConfEditor(Label = "Filename JsonPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResponseType' && .value == 'Json' } && " +
            "._children{.key == 'JsonFilenameType' && .value == 'JsonPath' } || (" +
            "._children{.key == 'ResponseType' && .value == 'Multipart' } && " +
            "._children{.key == 'MultipartResponseType' && .value == 'Json' } && " +
            "._children{.key == 'JsonFilenameType' && .value == 'JsonPath' })}",
            HelpText = "JsonPath expression returning filename and file extension.\nWhen left empty and UpdateFile is set to true, the first file on the " +
            "object will be updated.")]
        public string FilenameJsonPath { get; set; }

        [DataMember(Order = 6, Name = "FilenameXPath")]
        [JsonConfEditor(Label = "Filename XPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{" +
            "._children{.key == 'ResponseType' && .value == 'Xml' } && " +
            "._children{.key == 'JsonFilenameType' && .value == 'XPath' } }",
            HelpText = "XPath expression returning filename and file extension.\nWhen left empty and UpdateFile is set to true, the first file on the " +
            "object will be updated.")]
        public string FilenameXPath { get; set; }

        /// <summary>
        /// The fallback name source. It is shown for Binary responses, for other responses whose
        /// filename type is Static or Dynamic, for Multipart responses with a non-Json part, and
        /// for Multipart Json parts when the filename type is not JsonPath.
        /// </summary>
        [DataMember(Order = 7, Name = "Filename")]
        [JsonConfEditor(Label = "Filename expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{" +
            "._children{.key == 'ResponseType' && .value == 'Binary' } || (" +
            "._children{.key == 'ResponseType' && .value != 'Binary' } && (" +
            "._children{.key == 'JsonFilenameType' && .value == 'Static' } || " +
            "._children{.key == 'JsonFilenameType' && .value == 'Dynamic' })) || (" +
            "(._children{.key == 'ResponseType' && .value == 'Multipart' } && " +
            "._children{.key == 'MultipartResponseType' && .value != 'Json' }) ||" +
            "(._children{.key == 'ResponseType' && .value == 'Multipart' } && " +
            "._children{.key == 'MultipartResponseType' && .value == 'Json' } && " +
            "._children{.key == 'JsonFilenameType' && .value != 'JsonPath' }))}",
            HelpText = "Filename expression returning filename and file extension.\nWhen left empty and UpdateFile is set to true, the first file on the " +
            "object will be updated.")]
        public string Filename { get; set; }

        /// <summary>
        /// Set to false in code as well as in the editor default, so a newly constructed instance
        /// has updating turned off.
        /// </summary>
        [DataMember(Order = 8, Name = "UpdateFile")]
        [JsonConfEditor(IsRequired = false, Label = "Update file content", DefaultValue = false, HelpText = "Update file content if file already exists.", 
                                                                                                                                    Hidden = false)]
        public bool UpdateFile { get; set; } = false;
    }
}
