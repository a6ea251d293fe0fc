/*
 * Defines the settings for a file action that adds files to or from an object found by a vault
 * search, which files to pick by wildcard on each side, and whether to delete the original
 * afterwards. The class is a data contract edited through the VAF JSON editor. The editor's
 * HideWhen and ShowWhen expressions show or hide fields depending on sibling values, such as the
 * action mode and the delete flag.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class AddOrReplaceFileConfig
    {
        [DataMember(Order = 1, Name = "FileActionMode")]
        [JsonConfEditor(Label = "File action", IsRequired = false, DefaultValue = FileActionMode.AddToCustomObject,
            HelpText = "Action that will be executed with file.")]
        public FileActionMode FileActionMode { get; set; }

        /// <summary>
        /// Hidden in the editor when the action mode is AddFromCustomObject.
        /// </summary>
        [DataMember(Order = 2, Name = "SourceFilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Source filename wildcards", ClearOnCopy = false, IsRequired = false,
            ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from source object.",
            Hidden = false, HideWhen = ".parent{._children{.key == 'FileActionMode' && .value == 'AddFromCustomObject' } }")]
        public IEnumerable<string> SourceFilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Code should read this property rather than the raw config. When no source wildcards are
        /// configured, it returns a new list holding only "*", so every file matches. A configured
        /// list, even an empty one, is returned as it is.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> SourceFilenameWildcards =>
            SourceFilenameWildcardsConfig == null
                ? SourceFilenameWildcardsConfig ?? new List<string> {"*"}
                : SourceFilenameWildcardsConfig;

        /// <summary>
        /// SearchSort below is shown in the editor only while this value is not null.
        /// </summary>
        [DataMember(Order = 3, Name = "TargetSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Target search",
            HelpText = "Target search filters to find target object in vault on which or from " +
                       "which files will be added or replaced." +
                       "Multiple search filters are combined with OR operator (at least one must be satisfied). " +
                       "Multiple search conditions inside a single search filter are combined with AND operator " +
                       "(all must be satisfied).")]
        public IEnumerable<VaultSearch> Search { get; set; }

        [DataMember(Order = 4, Name = "TargetSearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Target search sort",
            HelpText = "Sort target search results.", Hidden = true,
            ShowWhen = ".parent{._children{.key == 'TargetSearchFilters' && .value != 'null' } }")]
        public VaultSearchSort SearchSort { get; set; }

        [DataMember(Order = 5, Name = "TargetFilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Target filename wildcards", ClearOnCopy = false, IsRequired = false,
            ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from target object.",
            Hidden = false, HideWhen = ".parent{._children{.key == 'FileActionMode' && .value == 'AddToCustomobject' } } ")]
        public IEnumerable<string> TargetFilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Uses the same fallback as SourceFilenameWildcards: null yields a fresh list holding only
        /// "*", so with nothing configured all target files are selected.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> TargetFilenameWildcards =>
            TargetFilenameWildcardsConfig == null
                ? TargetFilenameWildcardsConfig ?? new List<string> {"*"}
                : TargetFilenameWildcardsConfig;

        [DataMember(Order = 6, Name = "DeleteOriginalFile")]
        [JsonConfEditor(Label = "Delete original file", DefaultValue = false, IsRequired = false,
            HelpText = "Delete original file.")]
        public bool DeleteOriginalFile { get; set; }

        /// <summary>
        /// Shown in the editor only when DeleteOriginalFile is true. Being a bool, it reads as
        /// false when the value is absent.
        /// </summary>
        [DataMember(Order = 7, Name = "DeleteObject", IsRequired = false)]
        [JsonConfEditor(Label = "Delete object of original file", DefaultValue =  false, 
            HelpText = "Whether object of original file should be deleted or not.", Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'DeleteOriginalFile' && .value == true } }")]
        public bool DeleteSourceObject { get; set; }
    }
}
