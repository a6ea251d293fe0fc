using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    // Settings of the state actions that only select files by wildcard (plus the remove-file choice), read by
    // DocumentProcessingStateActionConfig, DocumentProcessingModule, Factories/StateActionFactory and
    // StateActions/RemoveFileStateAction, in the pattern of RestoreFromPdfSettingsConfig (Fenleno.ExtensionKit.VAF's DocumentApproval holds
    // thinner older copies of the first two under Fenleno.ExtensionKit.VAF.Config.DocumentApproval.ActionSettings).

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
