/*
 * Describes one example document for AI classification as a serializable configuration entry: the
 * M-Files class it stands for, where its file is fetched from, which pages to read and which OCR
 * languages to use. It extends ResourceConfig and overrides its source members to give them their
 * own editor labels, help text and visibility rules. The selected ResourceType decides which of
 * the other source fields the editor shows.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Common.Ocr;
using Fenleno.ExtensionKit.Common.Placeholders;
using Configuration = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config
{
    /// <summary>
    /// NameMember makes the editor title each entry in a list of examples with its ExampleClass
    /// value instead of a generic label.
    /// </summary>
    [DataContract]
    [MFiles.VAF.Configuration.JsonConfEditor(NameMember = "ExampleClass")]
    public class AiClassifyExampleConfig : ResourceConfig
    {
        /// <summary>
        /// AllowEmpty = false and IsRequired = true make the editor demand a class; the DataMember
        /// itself does not mark the member as required.
        /// </summary>
        [DataMember(Order = 0, Name = "ExampleClass")]
        [MFiles.VAF.Configuration.MFClass(AllowEmpty = false)]
        [MFiles.VAF.Configuration.MFSubstructureReference(Label = "Example class",
            HelpText = "The M-Files class this example document represents. The class name is used as the classification " +
                       "label — the model will assign this exact label to documents it considers similar to this example.",
            IsRequired = true)]
        public MFiles.VAF.Configuration.MFIdentifier ExampleClass { get; set; }

        /// <summary>
        /// Order values set the serialized order, not the declaration order: ResourceSearch (3) and
        /// SearchTimeout (4) are written before Property (5) and FilenameWildcards (6).
        /// </summary>
        [DataMember(Order = 1, Name = "ResourceType", IsRequired = true)]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Example document source",
                HelpText = "How to locate the example document.\n" +
                           " 'From source object' uses a file from the object that triggered the rule.\n" +
                           " 'From search' finds an object in the vault matching search conditions.\n" +
                           " 'From path' loads a file from the server's file system (on-premise only).")]
        public override ResourceSource? ResourceType { get; set; }

        /// <summary>
        /// The ShowWhen query checks the sibling ResourceType key, so this field appears for
        /// FromSourceObject and FromSearch and stays hidden for any other source.
        /// </summary>
        [DataMember(Order = 5, Name = "Property", IsRequired = false)]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "File object property path", IsRequired = false, ClearOnCopy = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResourceType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "A lookup property expression that navigates from the source object (or search result) " +
                       "to the object that holds the example file. \n" +
                       "Leave empty if the file is attached directly to the source object or search result.")]
        public override string Property { get; set; }

        /// <summary>
        /// Uses the same visibility rule as Property. The serialized name FilenameWildcards differs
        /// from the member name FilenameWildcardsConfig, so renaming the member does not change the
        /// stored key.
        /// </summary>
        [DataMember(Order = 6, Name = "FilenameWildcards", IsRequired = false)]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResourceType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Wildcard patterns used to select which file to use from the object (e.g. '*.pdf'). \n" +
                       "Leave empty to use the first file on the object.")]
        public override IEnumerable<string> FilenameWildcardsConfig { get; set; }

        //From search
        [DataMember(Order = 3, Name = "ExampleSearch", IsRequired = false)]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Classify example search", Hidden = true, ChildName = "Search",
            ShowWhen = ".parent._children{.key == 'ResourceType' && .value == 'FromSearch' }",
            HelpText = "Search conditions used to find the vault object that contains this example document.\n" +
                       "IMPORTANT: if the search matches more than one object, only the first result is used. \n" +
                       "There is no guaranteed sort order, so the 'first' object may change between runs. \n" +
                       "Make your conditions specific enough to match exactly one object (e.g. search by a unique property value or object ID).")]
        public override IEnumerable<Search> ResourceSearch { get; set; } = new List<Search>();

        /// <summary>
        /// The editor limits input to 1–90 and defaults to 60, and the initializer also sets 60.
        /// Its ShowWhen wraps the sibling check in .parent { }, unlike the Property and wildcard
        /// fields, but it tests the same ResourceType key, for FromSearch only.
        /// </summary>
        [DataMember(Order = 4, Name = "SearchTimeout")]
        [MFiles.VAF.Configuration.JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false,
            HelpText = "Search timeout in seconds (1–90). \n" +
                       "If the vault search used to find the example document takes longer than this, the example is skipped.",
            Hidden = true,
            ShowWhen = ".parent { ._children{.key == 'ResourceType' && .value == 'FromSearch'} }")]
        public override int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// The mask accepts an empty string or comma-separated page numbers and ranges with no
        /// spaces: '1,3-5' passes, while '1, 3', '1-' and '1,,2' are rejected. Its DataMember has
        /// no Name, so the member name Pages is the serialized key.
        /// </summary>
        [DataMember(Order = 7)]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Pages to process", RegExMask = @"^$|^(\d+(-\d+)?)(,(\d+(-\d+)?))*$", DefaultValue = "",
            HelpText = "Limits which pages of the example document are sent to the model. \n" +
                       "Use a comma-separated list of page numbers and/or ranges (e.g. '1', '1-2', '1,3-5'). \n" +
                       "Leave empty to include all pages. \n" +
                       "Tip: limiting pages keeps the example concise — since example text is sent with every classification request, " +
                       "including only the most identifying pages reduces prompt size and improves performance.")]
        public virtual string Pages { get; set; } = "";

        /// <summary>
        /// Starts as an empty list rather than null, so readers can enumerate it without a null
        /// check. ChildName sets the label of each added entry.
        /// </summary>
        [DataMember(Order = 8, Name = "OcrLanguages")]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, Label = "OCR languages", ChildName = "Language",
            HelpText = "Languages used by OCR when this example document is a scanned image or a PDF without a text layer. \n" +
                       "Add multiple languages if the document contains text in more than one language. \n" +
                       "Leave empty to use the default (English). \n" +
                       "Note: only applies when the document requires OCR — documents with a selectable text layer are read directly.")]
        public List<OcrLanguage> OcrLanguages { get; set; } = new List<OcrLanguage>();
    }
}
