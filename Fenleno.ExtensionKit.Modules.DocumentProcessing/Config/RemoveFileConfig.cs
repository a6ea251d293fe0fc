/*
 * Describes how files are removed: from the source object itself, or from target objects found by
 * a vault search. RemoveFileActionMode drives the editor: choosing RemoveFromCustomObject hides
 * the source wildcards and reveals the target search and the target wildcards. Either set of
 * wildcards falls back to "*" when left null. Two flags choose what follows the removal:
 * converting to a single file, and deleting the source object.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class RemoveFileConfig
    {
        /// <summary>
        /// Defaults to RemoveFromSourceObject both in the editor and on a newly constructed
        /// instance, so an unset value behaves the same in both places.
        /// </summary>
        [DataMember(Order = 1, Name = "RemoveFileActionMode")]
        [JsonConfEditor(Label = "Remove file action", IsRequired = false, DefaultValue = RemoveFileActionMode.RemoveFromSourceObject, HelpText = "Action that will be executed with file.")]
        public RemoveFileActionMode RemoveFileActionMode { get; set; } = RemoveFileActionMode.RemoveFromSourceObject;

        /// <summary>
        /// Hidden in the editor only when the mode is RemoveFromCustomObject. The value can still
        /// be stored while it is hidden.
        /// </summary>
        [DataMember(Order = 2, Name = "SourceFilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Source filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files for deletion from source object.", Hidden = false, HideWhen = ".parent{._children{.key == 'RemoveFileActionMode' && .value == 'RemoveFromCustomObject' } }")]
        public IEnumerable<string> SourceFilenameWildcardsConfig { get; set; } = null;
        /// <summary>
        /// Not serialized. A null configured list becomes a new "*" list, so every file on the
        /// source object is selected; an empty list is returned unchanged.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> SourceFilenameWildcards => SourceFilenameWildcardsConfig ?? new List<string> { "*" };

        /// <summary>
        /// Has no initializer, so it is null unless configured. The editor shows it only for the
        /// RemoveFromCustomObject mode.
        /// </summary>
        [DataMember(Order = 3, Name = "TargetSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Target search",
         HelpText = "Target search filters to find target object in vault on which files will be deleted." +
         "Multiple search filters are combined with OR operator (at least one must be satisfied). " +
         "Multiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
         Hidden = true, ShowWhen = ".parent{._children{.key == 'RemoveFileActionMode' && .value == 'RemoveFromCustomObject' } }")]
        public IEnumerable<VaultSearch> Search { get; set; }

        /// <summary>
        /// Shown only once TargetSearchFilters has a non-null value, since sorting needs search
        /// results. It has no default and stays null when unset.
        /// </summary>
        [DataMember(Order = 4, Name = "TargetSearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Target search sort", HelpText = "Sort target search results.",
            Hidden = true, ShowWhen = ".parent{._children{.key == 'TargetSearchFilters' && .value != 'null' } }")]
        public VaultSearchSort SearchSort { get; set; }

        /// <summary>
        /// Shown under the same condition as the target search, that is, only for the
        /// RemoveFromCustomObject mode.
        /// </summary>
        [DataMember(Order = 5, Name = "TargetFilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Target filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText",
            HelpText = "Filename wildcards used to select files for deletion from target object.",
            Hidden = true, ShowWhen = ".parent{._children{.key == 'RemoveFileActionMode' && .value == 'RemoveFromCustomObject' } }")]
        public IEnumerable<string> TargetFilenameWildcardsConfig { get; set; } = null;

        /// <summary>
        /// Not serialized. A null configured list gives "*", which matches every file on each
        /// target object.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> TargetFilenameWildcards => TargetFilenameWildcardsConfig ?? new List<string> { "*" };

        /// <summary>
        /// Off by default, in the editor and on a new instance alike.
        /// </summary>
        [DataMember(Order = 6, Name = "ConvertToSingleFile")]
        [JsonConfEditor(Label = "Convert to single-file", DefaultValue = false, IsRequired = false, HelpText = "Specifies whether the object needs to be converted to a single-file after file deletion." +
            "\n - Conversion to a single-file can only be done if the object contains only one file.")]
        public bool ConvertToSingleFile { get; set; } = false;        

        /// <summary>
        /// Serialized as DeleteObject while the property is named DeleteSourceObject; stored
        /// configurations bind by the serialized name.
        /// </summary>
        [DataMember(Order = 7, Name = "DeleteObject", IsRequired = false)]
        [JsonConfEditor(Label = "Delete object of removed file", DefaultValue = false,
            HelpText = "Specifies whether object of the deleted file should be deleted too or not.")]
        public bool DeleteSourceObject { get; set; } = false;
    }
}
