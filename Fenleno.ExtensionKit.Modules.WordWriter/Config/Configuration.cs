/*
 * Defines the stored settings of the Word-writing module as a tree: a root config holds rule
 * groups, each rule holds a trigger source and a list of file actions, and each file action holds
 * one settings block per action kind. DataMember names and orders fix the serialized keys.
 * JsonConfEditor attributes drive the configuration editor, where ShowWhen expressions reveal only
 * the block matching the selected Action. At run time GetActionSettings returns that same block,
 * so the enum values, the ShowWhen strings and the switch cases must be kept in step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config
{
    /// <summary>
    /// Root module config; it overrides RuleGroups only to give it its serialized name, order and
    /// editor labels.
    /// </summary>
    [DataContract]
    public class Configuration : FileBasedModuleConfig<WordWriterRule, AdvancedModuleSettings>
    {
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override List<FileRuleGroup<WordWriterRule>> RuleGroups
        {
            // No initializer, so the list stays null unless it is set or present in the stored
            // configuration.
            get;
            set;
        }
    }
    
    /// <summary>
    /// The editor labels each rule in a list by its Name member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class WordWriterRule : FileBasedRule
    {
        /// <summary>
        /// The HideWhen expression hides these filters when the sibling Trigger key is Orchestrated
        /// or ObjectLeftState.
        /// </summary>
        [DataMember(Order = 14, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.",
                    HideWhen = ".parent._children{(.key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ))}")]
        public override TriggerSourceObj TriggerObjConfig { get; set; }

        /// <summary>
        /// Serialized under the key "FileActions" even though the property is WordFileActions;
        /// callers working with the base type read it through FileActions below.
        /// </summary>
        [DataMember(Order = 110, Name = "FileActions")]
        [JsonConfEditor(IsRequired = true, Label = "File actions", ChildName = "File action")]
        public IEnumerable<WordWriterFileActionConfig> WordFileActions { get; set; }

        /// <summary>
        /// Hands the Word-specific list to the base type as-is through IEnumerable covariance, so a
        /// null list stays null.
        /// </summary>
        public override IEnumerable<FileActionConfig> FileActions => WordFileActions;

        /// <summary>
        /// Excluded from serialization; it only reads the base's ErrorHandlingBehaviourConfig.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => base.ErrorHandlingBehaviourConfig;
    }
    
    /// <summary>
    /// One file action: an Action choice plus one settings block per action kind, of which only the
    /// chosen one is used.
    /// </summary>
    [DataContract]
    public class WordWriterFileActionConfig : FileActionConfig
    {
        /// <summary>
        /// Nullable even though the editor marks it required; a null value makes GetActionSettings
        /// return null.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(Action))]
        [JsonConfEditor(IsRequired = true, Label = "Action", HelpText = "Type of action.")]
        public Enums.FileActionType? Action { get; set; }

        /// <summary>
        /// Every settings block starts non-null, so an absent key still yields an empty object, and
        /// Hidden plus ShowWhen keeps it out of view until the matching Action is picked.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(InsertImage))]
        [JsonConfEditor(Label = "Configuration", Hidden = true, HelpText = @"Define image which will be inserted in Word file.",
                        ShowWhen = @".parent._children{.key == 'Action' && .value == 'InsertImage' }")]
        public InsertImageSettingsConfig InsertImage { get; set; } = new InsertImageSettingsConfig();
        
        [DataMember(Order = 11, Name = nameof(InsertExcelObject))]
        [JsonConfEditor(Label = "Configuration", Hidden = true,  HelpText = @"Define excel object which will be inserted in Word file.",
                        ShowWhen = @".parent._children{.key == 'Action' && .value == 'InsertExcelObject' }")]
        public InsertExcelObjectSettingsConfig InsertExcelObject { get; set; } = new InsertExcelObjectSettingsConfig();
        
        [DataMember(Order = 12, Name = nameof(InsertMFilesValues))]
        [JsonConfEditor(Label = "Configuration", Hidden = true,  HelpText = @"Define M-Files values will be inserted in Word file.",
                        ShowWhen = @".parent._children{.key == 'Action' && .value == 'InsertMFilesValues' }")]
        public InsertMFilesValuesSettingsConfig InsertMFilesValues { get; set; } = new InsertMFilesValuesSettingsConfig();
        
        /// <summary>
        /// From here on the orders are 130 to 134, which places these blocks after the base members
        /// and the earlier blocks.
        /// </summary>
        [DataMember(Order = 130, Name = nameof(InsertTable))]
        [JsonConfEditor(Label = "Configuration", Hidden = true,  HelpText = @"Define table which will be inserted in Word file.",
                        ShowWhen = @".parent._children{.key == 'Action' && .value == 'InsertTable' }")]
        public InsertTableSettingsConfig InsertTable { get; set; } = new InsertTableSettingsConfig();

        [DataMember(Order = 131, Name = nameof(ReplaceHeaderFooter))]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = @".parent._children{.key == 'Action' && .value == 'ReplaceHeaderFooter' }")]
        public ReplaceHeaderFooterSettingsConfig ReplaceHeaderFooter { get; set; } = new ReplaceHeaderFooterSettingsConfig();

        [DataMember(Order = 132, Name = nameof(UpdateStyles))]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = @".parent._children{.key == 'Action' && .value == 'UpdateStyles' }")]
        public UpdateStylesSettingsConfig UpdateStyles { get; set; } = new UpdateStylesSettingsConfig();

        [DataMember(Order = 133, Name = nameof(CopyContentFromBookmark))]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = @".parent._children{.key == 'Action' && .value == 'CopyContentFromBookmark' }")]
        public CopyContentFromBookmarkSettingsConfig CopyContentFromBookmark { get; set; } = new CopyContentFromBookmarkSettingsConfig();

        [DataMember(Order = 134, Name = nameof(ApplyFullTemplate))]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = @".parent._children{.key == 'Action' && .value == 'ApplyFullTemplate' }")]
        public ApplyFullTemplateSettingsConfig ApplyFullTemplate { get; set; } = new ApplyFullTemplateSettingsConfig();
        
        /// <summary>
        /// Excluded from serialization, so it never comes from the stored configuration.
        /// </summary>
        [IgnoreDataMember]
        public override CopyModeExt MapMode { get; set; }

        /// <summary>
        /// Maps the chosen Action to its settings block: for example, Action = InsertTable returns
        /// the InsertTable object, and the other blocks are ignored; a null Action or an enum value
        /// not listed here returns null.
        /// </summary>
        public override ActionSettingsConfig GetActionSettings()
        {
            if (Action == null) return null;
            switch (Action.Value)
            {
                case Enums.FileActionType.InsertImage:
                    return InsertImage;
                case Enums.FileActionType.InsertExcelObject:
                    return InsertExcelObject;
                case Enums.FileActionType.InsertMFilesValues:
                    return InsertMFilesValues;
                case Enums.FileActionType.InsertTable:
                    return InsertTable;
                case Enums.FileActionType.ReplaceHeaderFooter:
                    return ReplaceHeaderFooter;
                case Enums.FileActionType.UpdateStyles:
                    return UpdateStyles;
                case Enums.FileActionType.CopyContentFromBookmark:
                    return CopyContentFromBookmark;
                case Enums.FileActionType.ApplyFullTemplate:
                    return ApplyFullTemplate;
                default:
                    return null;
            }
        }
    }
}
