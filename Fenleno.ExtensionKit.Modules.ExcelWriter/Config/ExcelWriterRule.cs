/*
 * Defines one Excel writer rule on top of the shared file-based rule: which objects trigger it,
 * which source files it selects by filename wildcard, which Excel file actions it runs, how those
 * actions commit versions and how errors are handled. FileActions exposes ExcelFileActions to the
 * base rule code. A group of members fixes values the base type expects but this rule does not let
 * the user configure: changes always apply to the source object, state actions are always empty,
 * and reading the property error-handling setting throws.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name ))]
    public class
        ExcelWriterRule : FileBasedRule
    {
        /// <summary>
        /// Hidden for Orchestrated and ObjectLeftState triggers, and for ButtonClick triggers that
        /// run on selected objects or on all objects in the current view.
        /// </summary>
        [DataMember(Order = 14, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.", HideWhen = ".parent{  (._children{ .key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) }) ||  (._children{ .key == 'Trigger' && .value == 'ButtonClick' } && ._children{ .key == 'RunOn' && ( .value == 'SelectedObjects' || .value == 'AllObjectsInCurrentView' ) }) }")]
        public override TriggerSourceObj TriggerObjConfig { get; set; }

        /// <summary>
        /// Has no initializer, so in code it holds the enum's zero value until set; only the editor
        /// default is MultiVersion.
        /// </summary>
        [DataMember(Order = 92, Name = "ActionExecutionMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ActionExecutionMode.MultiVersion, Label = "Action execution mode", HelpText = "Determines how rule actions will be executed. \nMultiVersion - Each document change will create new version of a object.\nSingleVersion - All document changes will be committed in a single version.")]
        public ActionExecutionMode ActionExecutionMode { get; set; }

        /// <summary>
        /// Declared with new, which hides the base member of the same name, so code that reads it
        /// through the base type does not see this value.
        /// </summary>
        [DataMember(Order = 100, Name = "FilenameWildcards", IsRequired = true)]
        [JsonConfEditor(Label = "Source filename wildcards", ClearOnCopy = false, IsRequired = false, ChildName = "Filename wildcard", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public new System.Collections.Generic.IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Source wildcards with placeholders expanded against the object; "*" when none are configured.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetFilenameWildcards(global::MFiles.VAF.Common.ObjVerEx obj)
            => FilenameWildcardsConfig != null ? System.Linq.Enumerable.ToList(System.Linq.Enumerable.DefaultIfEmpty(FilenameWildcardsConfig.ExpandTextsSafe(obj), "*")) : new System.Collections.Generic.List<string>() { "*" };

        /// <summary>
        /// Returns whatever ExcelFileActions holds, null included, typed as the base
        /// FileActionConfig sequence.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<FileActionConfig> FileActions => ExcelFileActions;

        [DataMember(Order = 110, Name = "FileActions")]
        [JsonConfEditor(IsRequired = true, Label = "File actions", ChildName = "File action")]
        public System.Collections.Generic.IEnumerable<ExcelWriterFileActionConfig> ExcelFileActions { get; set; }

        /// <summary>
        /// Shown only in Advanced configuration mode; the ErrorHandlingBehaviour override returns
        /// this value unchanged.
        /// </summary>
        [DataMember(Order = 200, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Error handling behavior", IsRequired = false, HelpText = "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.", Hidden = true, DefaultValue = ErrorHandlingBehaviour.Continue, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; }


        #region NOT APPLICABLE PROPERTIES

        /// <summary>
        /// Fixed to SourceObject and not serialized, so the target of changes cannot be configured.
        /// </summary>
        [IgnoreDataMember]
        public CopyModeExt ApplyChangesTo { get { return CopyModeExt.SourceObject; } }

        /// <summary>
        /// Passes the configured value straight through, so the configured setting is the effective
        /// one.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour { get { return ErrorHandlingBehaviourConfig; } }

        /// <summary>
        /// Throws NotSupportedException on every read, so no caller may query this value for this
        /// rule type.
        /// </summary>
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour
        {
            get { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Builds a new empty list on every call, so anything added to the returned list is lost.
        /// </summary>
        public System.Collections.Generic.List<StateActionConfig> StateActions
        {
            get
            {
                return new System.Collections.Generic.List<StateActionConfig>();
            }
        }
               
        /// <summary>
        /// Hidden in the editor and excluded from serialization, so it holds only values assigned
        /// in code.
        /// </summary>
        [IgnoreDataMember]
        [JsonConfEditor(Hidden = true)]
        public System.Collections.Generic.IEnumerable<PropertySetterBasedOnErrorHandling> SetProperties { get; set; }

//        [IgnoreDataMember]
//        [JsonConfEditor(Hidden = true)]
//        public override DataExtractionConfig DataExtraction { get; set; }

        [DataMember(Order = 9999, Name = "ExecutionMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ExecutionMode.BackgroundTransaction, Label = "Execution mode", HelpText = "Defines when rule is executed: \n- Background: in background, with no transaction. \n- BackgroundTransaction: in background transaction.", Hidden = true, ShowWhen = ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' } && ._children{.key == 'Trigger' && .value != 'ButtonClick' } }")]
        public override BackgroundExecutionMode ExecutionModeConfig { get; set; } = BackgroundExecutionMode.BackgroundTransaction;

//        [IgnoreDataMember]
//        [JsonConfEditor(Hidden = true)]
//        public override XmlOperationMode XmlOperationMode { get; set; } = XmlOperationMode.None;
        #endregion
    }
}
