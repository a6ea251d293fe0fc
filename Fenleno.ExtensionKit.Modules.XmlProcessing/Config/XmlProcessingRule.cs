/*
 * Defines an Xml processing rule that selects files on an object by wildcards and either modifies
 * them through a list of file actions or extracts data from them, depending on XmlOperationMode.
 * In Write mode the editor shows XmlFileActions, the action execution mode and property setters;
 * in Extract mode those are hidden and DataExtraction is shown. Several base members are fixed
 * here: changes apply to the source object, both error-handling behaviours read
 * ErrorHandlingBehaviourConfig, and state actions come back as an empty list.
 */
#region Namespace imports

	using System;
	using System.Collections.Generic;
	using System.Linq;
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;
    using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
    using Fenleno.ExtensionKit.Common.Config.Common.Rules;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using Fenleno.ExtensionKit.Common.Config.Common.Target;
    using Fenleno.ExtensionKit.Common.Config.Common.Enums;
    using MFiles.VAF.Configuration.JsonAdaptor;
    using Fenleno.ExtensionKit.Common.Placeholders;
    using System.Xml;
    using System.Xml.XPath;

#endregion

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class XmlProcessingRule : FileBasedRule
    {
        /// <summary>
        /// Hidden when Trigger is Orchestrated or ObjectLeftState, or when Trigger is ButtonClick
        /// with RunOn set to SelectedObjects or AllObjectsInCurrentView; the conditions test
        /// sibling keys of this rule.
        /// </summary>
        [DataMember(Order = 14, Name = "Source")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Trigger source",
            HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.", 
            HideWhen = ".parent{ " +
            " (._children{ .key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) }) || " +
            " (._children{ .key == 'Trigger' && .value == 'ButtonClick' } && ._children{ .key == 'RunOn' && ( .value == 'SelectedObjects' || .value == 'AllObjectsInCurrentView' ) }) }"
        )]
        public override TriggerSourceObj TriggerObjConfig { get; set; }
        /// <summary>
        /// Exposes XmlFileActions through the base type via IEnumerable covariance, so it is null
        /// whenever XmlFileActions is null.
        /// </summary>
        public override IEnumerable<FileActionConfig> FileActions => XmlFileActions;

        [DataMember(Order = 92, Name = "ActionExecutionMode")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ActionExecutionMode.MultiVersion,
            Label = "Action execution mode",
            HelpText = "Determines how rule actions will be executed. \nMultiVersion - Each document change will create new version of a object.\nSingleVersion - All document changes will be committed in a single version.", 
            Hidden = false, 
            HideWhen = ".parent._children{.key == 'XmlOperationMode' && .value == 'Extract' }"
        )]
        public override ActionExecutionMode ActionExecutionMode { get; set; }

        /// <summary>
        /// Declared with new, so it hides the base member of the same name; GetFilenameWildcards
        /// below reads this property.
        /// </summary>
        [DataMember(Order = 100, Name = "FilenameWildcards", IsRequired = true)]
        [JsonConfEditor(
            Label = "Source filename wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            ChildName = "Filename wildcard",
            HelpText = "Filename wildcards used to select files from object on which action will be executed."
        )]
        public new IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Falls back to a single "*" in two cases: when the config is null, and when expansion
        /// yields no items, through DefaultIfEmpty. For example, an empty configured list returns
        /// ["*"], while entries that expand to two patterns return those two.
        /// </summary>
        public override IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj) =>
            FilenameWildcardsConfig != null ? FilenameWildcardsConfig.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList() : new List<string> { "*" };

        /// <summary>
        /// Hidden in Extract mode; the element-level operations live inside each
        /// XmlProcessingFileActionConfig.
        /// </summary>
        [DataMember(Order = 110, Name = "FileActions")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "File actions",
            ChildName = "File action", 
            Hidden = false,
            HideWhen = ".parent._children{.key == 'XmlOperationMode' && .value == 'Extract' }")]
        public IEnumerable<XmlProcessingFileActionConfig> XmlFileActions { get; set; }

        /// <summary>
        /// Hidden by default and shown only when XmlOperationMode is Extract, the reverse of the
        /// write-side settings.
        /// </summary>
        [DataMember(Order = 111, Name = "DataExtraction")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Data extraction", 
            HelpText = "Controls extraction of metadata, files, or objects from a specified XML file.", 
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'XmlOperationMode' && .value == 'Extract' }")]
        public override DataExtractionConfig DataExtraction { get; set; }

        /// <summary>
        /// Shown only when the sibling ConfigurationMode key is Advanced; its value feeds both
        /// ErrorHandlingBehaviour and PropertyErrorHandlingBehaviour below.
        /// </summary>
        [DataMember(Order = 200, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(
            Label = "Error handling behavior",
            IsRequired = false,
            HelpText = "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.",
            Hidden = true,
            DefaultValue = ErrorHandlingBehaviour.Continue,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; }
        
        /// <summary>
        /// Fixed to SourceObject and not serialized, so no configuration can redirect changes
        /// elsewhere.
        /// </summary>
        [IgnoreDataMember]
        public override CopyModeExt ApplyChangesTo => CopyModeExt.SourceObject;
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;
        /// <summary>
        /// Shares ErrorHandlingBehaviourConfig with ErrorHandlingBehaviour, so property-setting
        /// errors follow the same setting as other errors.
        /// </summary>
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;
        /// <summary>
        /// Builds a new empty list on every read, so state actions cannot be configured here and
        /// changes to the returned list are discarded.
        /// </summary>
        public override List<StateActionConfig> StateActions => new List<StateActionConfig>();

        /// <summary>
        /// Initialized to Write, matching the editor default; several other editors test this key
        /// to switch between the Write and Extract layouts.
        /// </summary>
        [DataMember(Order = 109, Name = "XmlOperationMode")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = XmlOperationMode.Write,
            Label = "Xml operation mode",
            HelpText = "Determines the operation mode. \nExtract - Extract metadata, files, or objects from a specified XML file.\nWrite - Modify the Xml document with configurable file actions."
        )]
        public override XmlOperationMode XmlOperationMode { get; set; } = XmlOperationMode.Write;

        /// <summary>
        /// Starts as an empty list and is hidden in Extract mode, like the file actions.
        /// </summary>
        [DataMember(Order = 199, Name = "SetProperties")]
        [JsonConfEditor(
            ChildName = "Property setter",
            Label = "Set properties", 
            Hidden = false,
            HideWhen = ".parent._children{.key == 'XmlOperationMode' && .value == 'Extract' }",
            HelpText = "Properties that will be set on source or specifed target object(s) based on 'Error handling behavior'. \nCan be either static or dynamic, referencing properties from source, vault search, specify search or reference objects. \nNOTE: OnError properties will be only set if 'Error handling behavior' is set to Stop."
        )]
        public override IEnumerable<PropertySetterBasedOnErrorHandling> SetProperties { get; set; } = new List<PropertySetterBasedOnErrorHandling>();


        /// <summary>
        /// Shown only in Advanced configuration mode and when Trigger is not ButtonClick; the
        /// initializer sets BackgroundTransaction for new instances.
        /// </summary>
        [DataMember(Order = 9999, Name = "ExecutionMode")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ExecutionMode.BackgroundTransaction,
            Label = "Execution mode",
            HelpText = "Defines when rule is executed: \n- Background: in background, with no transaction. \n- BackgroundTransaction: in background transaction.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' } && ._children{.key == 'Trigger' && .value != 'ButtonClick' } }")]
        public override BackgroundExecutionMode ExecutionModeConfig { get; set; } = BackgroundExecutionMode.BackgroundTransaction;

    }
}
