/*
 * Configures one file action of an Excel writer rule: which action runs, the target object, the
 * target filename wildcards, and separate settings for the CopyContent and Cell actions.
 * GetActionSettings hands the shared file-action code whichever settings object matches Action.
 * The wildcard members turn the configured patterns into strings and fall back to "*", so every
 * file matches when no patterns are set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
    [DataContract]
    public class
        ExcelWriterFileActionConfig : FileActionConfig
    {
        /// <summary>
        /// Nullable, so an unset action stays distinguishable from a set one; in that case
        /// GetActionSettings returns null.
        /// </summary>
        [DataMember(Order = 3, Name = "Action")]
        [JsonConfEditor(IsRequired = true, Label = "Action", HelpText = "Type of action.")]
        public FileActionType? Action { get; set; }
        
        /// <summary>
        /// Shown only when MapMode is SpecifyTargetObject; starts as a new TargetObject, not null.
        /// </summary>
        [DataMember(Order = 5, Name = "Target")]
        [JsonConfEditor(Hidden = true,  Label = "Target object", ShowWhen = ".parent._children{.key == 'MapMode' && .value == 'SpecifyTargetObject' }", HelpText = "Target object content will be copied to.")]
        public TargetObject TargetObj { get; set; } = new TargetObject();

        /// <summary>
        /// Shown for CopyContent actions, and for Cell actions only when a target object is
        /// specified; null if never configured.
        /// </summary>
        [DataMember(Order = 6, Name = "TargetFilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Target filename wildcards", ClearOnCopy = false, IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Action' && .value == 'CopyContent' } || (._children{ .key == 'Action' && .value == 'Cell'} && ._children{ .key == 'MapMode' && .value == 'SpecifyTargetObject' }) }", ChildName = "Filename wildcard", HelpText = "Filename wildcards used to select files from target object to which content will be copied.")]
        public IEnumerable<EkPlaceholderText> TargetFilenameWildcardsConfig {get; set;}

        [IgnoreDataMember]
        public IEnumerable<string> TargetFilenameWildcards
        {
            get
            {
                // Uses the raw texts with placeholders unexpanded. An empty configured list
                // becomes ["*"] through DefaultIfEmpty, and null returns a new ["*"].
                if(TargetFilenameWildcardsConfig != null)
                    return TargetFilenameWildcardsConfig.ToRawTexts().DefaultIfEmpty("*").ToList();

                return new List<string>{"*"};
            }
        }

        public IEnumerable<string> GetTargetFilenameWildcards(global::MFiles.VAF.Common.ObjVerEx targetObj)
        {
            // Uses the same "*" fallback as TargetFilenameWildcards, but first expands the
            // placeholders against the given object.
            if(TargetFilenameWildcardsConfig != null)
                return TargetFilenameWildcardsConfig.ExpandTextsSafe(targetObj).DefaultIfEmpty("*").ToList();

            return new List<string>{"*"};
        }
        
        [DataMember(Order = 10, Name = "CopyContent")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'CopyContent' }")]
        public CopyContentSettingsConfig CopyContent { get; set; } = new CopyContentSettingsConfig();

        [DataMember(Order = 10, Name = "Cell")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'Cell' }")]
        public CellSettingsConfig Cell { get; set; } = new CellSettingsConfig();

        /// <summary>
        /// Both settings objects always exist, and only the one matching Action is returned: Cell
        /// returns the CellSettingsConfig, CopyContent returns the CopyContentSettingsConfig, and
        /// an unset Action returns null.
        /// </summary>
        public override ActionSettingsConfig GetActionSettings()
        {
            switch (Action)
            {
                case FileActionType.CopyContent:
                    return CopyContent;
                case FileActionType.Cell:
                    return Cell;
                default:
                    return null;
            }
        }
    }
}
