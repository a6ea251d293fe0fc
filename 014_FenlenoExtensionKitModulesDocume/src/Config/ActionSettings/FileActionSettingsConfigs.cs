using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    // Settings of the state actions that only select files by wildcard (plus the remove-file choice). They stand
    // nowhere else in this module in this first commit (007's DocumentApproval holds thinner older copies of the
    // first two under Fenleno.ExtensionKit.VAF.Config.DocumentApproval.ActionSettings); written from their callers
    // (DocumentProcessingStateActionConfig, DocumentProcessingModule, Factories/StateActionFactory,
    // StateActions/RemoveFileStateAction) in the pattern of RestoreFromPdfSettingsConfig.

    [DataContract]
    public abstract class WildcardActionSettingsConfig : ActionSettingsConfig
    {
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// The raw wildcards, "*" when none are configured.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
            => FilenameWildcardsConfig != null
                ? FilenameWildcardsConfig.ToRawTexts().DefaultIfEmpty("*").ToList()
                : new List<string> { "*" };

        /// <summary>
        /// The wildcards with their placeholders expanded on the given object, "*" when none are configured.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
            => FilenameWildcardsConfig != null
                ? FilenameWildcardsConfig.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList()
                : new List<string> { "*" };
    }

    [DataContract]
    public class RemoveSignaturesSettingsConfig : WildcardActionSettingsConfig
    {
    }

    [DataContract]
    public class RemoveWatermarksSettingsConfig : WildcardActionSettingsConfig
    {
    }

    [DataContract]
    public class UndoMergeSettingsConfig : WildcardActionSettingsConfig
    {
    }

    [DataContract]
    public class SyncFileNamesWithObjectTitleSettingsConfig : WildcardActionSettingsConfig
    {
    }

    [DataContract]
    public class RemoveFileSettingsConfig : WildcardActionSettingsConfig
    {
        [DataMember(Order = 4, Name = "RemoveFile")]
        public RemoveFileConfig RemoveFile { get; set; } = new RemoveFileConfig();
    }
}
