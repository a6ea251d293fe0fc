/*
 * Settings for merging selected files into a document: where to insert them, whether to delete the
 * source file and then the object afterwards, and which files to take. Two fields appear in the
 * editor only when a sibling setting has a given value. Those ShowWhen conditions match the
 * serialized member names, not the property names.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Models.Actions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Services.Actions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContractAttribute()]
    public class MergeConfig
    {
        /// <summary>
        /// Serialized as DocumentLocation, the key the ShowWhen condition on InsertAfterPage
        /// checks. Renaming that Name would keep the page field hidden.
        /// </summary>
        [DataMemberAttribute(Order = 1, Name = "DocumentLocation", IsRequired = false)]
        [JsonConfEditor(
            Label = "Insert location",
            DefaultValue = DocumentInsertLocation.End,
            IsRequired = false,
            HelpText = "Location in document where file(s) will be inserted."
        )]
        public DocumentInsertLocation InsertLocation { get; set; } = DocumentInsertLocation.End;

        /// <summary>
        /// Shown only when DocumentLocation equals 'AfterPage'. Min = 1 makes page 1 the lowest
        /// choice, so the earliest insertion falls between pages 1 and 2.
        /// </summary>
        [DataMemberAttribute(Order = 2, Name = "AfterPageLocation", IsRequired = false)]
        [JsonConfIntegerEditor(
            Min = 1,
            Label = "Page",
            DefaultValue = 1,
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'DocumentLocation' && .value == 'AfterPage' } }",
            HelpText = "Page of original object after which file(s) will be inserted."
        )]
        public int InsertAfterPage { get; set; } = 1;


        [DataMemberAttribute(Order = 3, Name = "DeleteFileOnMerge", IsRequired = false)]
        [JsonConfEditor(
            Label = "Delete file on merge",
            DefaultValue = false,
            HelpText = "Whether file should be deleted on object after merge or not."
            )]
        public bool DeleteFileOnMerge { get; set; } = false;


        /// <summary>
        /// Hidden unless DeleteFileOnMerge is true, so deleting the object is offered only together
        /// with deleting the file.
        /// </summary>
        [DataMemberAttribute(Order = 4, Name = "DeleteObjOnMerge", IsRequired = false)]
        [JsonConfEditor(
            Label = "Delete object on merge",
            DefaultValue = false,
            HelpText = "Whether object should be deleted after merge or not.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'DeleteFileOnMerge' && .value == true } }"
        )]
        public bool DeleteObjOnMerge { get; set; } = false;

        /// <summary>
        /// Has no initializer, so it stays null until configured.
        /// </summary>
        [DataMemberAttribute(Order = 5, Name = "File")]
        [JsonConfEditor(
            Label = "File",
            IsRequired = false,
            HelpText = "File(s) to add to document"
        )]
        public ObjectFileSelector File { get; set; }
    }
}
