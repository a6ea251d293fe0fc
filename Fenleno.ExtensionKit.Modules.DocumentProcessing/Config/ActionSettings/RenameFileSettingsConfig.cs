/*
 * Configuration for a file-rename action, serialized through DataContract members and edited via
 * JsonConfEditor attributes. Wildcard placeholder texts pick the files to rename, and NewName
 * supplies the generated name. ApplicationMode says whether that name replaces, prefixes or
 * suffixes the current file title, and DuplicateIndexSeparator joins a numeric index when names
 * collide. Wildcards are read either raw or expanded against an object version, and both forms
 * fall back to "*".
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    [DataContract]
    public class RenameFileSettingsConfig : ActionSettingsConfig
    {
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(
            Label = "Filename wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            HelpText = "Filename wildcards used to select files to rename (e.g. '*.pdf', 'Invoice*'). Supports placeholders. If empty, all files are matched.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Excluded from serialization because it is derived from FilenameWildcardsConfig.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            // Raw texts with no placeholder expansion; a null config and an empty list both become
            // ["*"], so an unconfigured action matches every file.
            get => FilenameWildcardsConfig?.ToRawTexts().DefaultIfEmpty("*").ToList() ?? new List<string> { "*" };
        }

        /// <summary>
        /// Same fallback as FilenameWildcards, but placeholders are expanded against the given
        /// object version first.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(ObjVerEx obj) => FilenameWildcardsConfig?.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList() ?? new List<string> { "*" };

        [DataMember(Order = 4, Name = "NewName")]
        [JsonConfEditor(
            Label = "New name",
            IsRequired = true,
            HelpText = "The name value to apply. Supports placeholders and property expressions. Depending on the name application mode this value will overwrite the existing file name, be added as a prefix, or be added as a suffix.")]
        public EkPlaceholderText NewName { get; set; }

        /// <summary>
        /// The rename action handles any value other than Prefix or Suffix as Overwrite.
        /// </summary>
        [DataMember(Order = 5, Name = "ApplicationMode")]
        [JsonConfEditor(
            Label = "Name application mode",
            DefaultValue = RenameApplicationMode.Overwrite,
            HelpText = "How the generated name is applied to the existing file name.\n" +
                       "Overwrite - replaces the entire file name with the generated value.\n" +
                       "Prefix - prepends the generated value to the existing file name.\n" +
                       "Suffix - appends the generated value to the existing file name.")]
        public RenameApplicationMode ApplicationMode { get; set; }

        /// <summary>
        /// The rename action treats null as "_", while an empty string turns a second 'Report' into
        /// 'Report1'.
        /// </summary>
        [DataMember(Order = 6, Name = "DuplicateIndexSeparator")]
        [JsonConfEditor(
            Label = "Duplicate index separator",
            DefaultValue = "_",
            HelpText = "Separator inserted before the numeric index when multiple files would receive the same name. " +
                       "For example, with separator '_' the files would be named: 'Report', 'Report_1', 'Report_2'. " +
                       "Leave empty to append the index directly.")]
        public string DuplicateIndexSeparator { get; set; } = "_";
    }
}
