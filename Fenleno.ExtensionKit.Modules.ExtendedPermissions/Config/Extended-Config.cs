/*
 * Holds the configuration model for the extended-permissions module: a root configuration with a
 * list of rule groups, each group holding ExtendedPermissionsRule entries, and each rule carrying
 * a list of permission sets. The DataMember attributes fix the stored names and order, and the
 * JsonConfEditor attributes drive how the editor shows each field. Properties marked
 * IgnoreDataMember are not stored; they override base rule members and report the stored settings,
 * or a fixed value, under the names the base class declares.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common;
using MFiles.VAF;
using System.ComponentModel;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ExtendedPermissionsRuleGroup, ExtendedPermissionsRule, AdvancedModuleSettings>
    {

        /// <summary>
        /// Overridden only to attach this module's stored name, order and editor labels; the value
        /// itself lives in the base property.
        /// </summary>
        [DataMember(Name = nameof(RuleGroups), Order = 2)]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<ExtendedPermissionsRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }

    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class ExtendedPermissionsRule : TriggerBasedRule
    {
        /// <summary>
        /// Each entry is one permission action run by the rule; the stored name equals the property
        /// name, so renaming the property changes the key that existing configuration is read from.
        /// </summary>
        [DataMember(Name = nameof(PermissionsSet), Order = 20)]
        [JsonConfEditor(IsRequired = false, Label = "Permissions set",  ChildName = "Permission set", HelpText = "Actions to set permission on source object or other object in the vault.")]
        public IEnumerable<Permissions.PermissionSet> PermissionsSet { get; set; }

        /// <summary>
        /// Not stored and has no setter, so this rule reports Continue for property errors whatever
        /// the configuration holds.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get => ErrorHandlingBehaviour.Continue; }

        /// <summary>
        /// Hidden by default and shown only when a sibling ConfigurationMode field equals Advanced;
        /// null means the mode was never chosen.
        /// </summary>
        [DataMember(Name = nameof(ExecutionMode), Order = 104)]
        [JsonConfEditor(
            Label = "Execution mode",
            IsRequired = false, 
            HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.\n", 
            Hidden = true, 
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public ExecutionMode? ExecutionModeConfig { get; set; } = null;

        /// <summary>
        /// A null ExecutionModeConfig becomes the enum's zero value through GetValueOrDefault, so
        /// the base class always receives a concrete mode.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode { get => ExecutionModeConfig.GetValueOrDefault(); }

        [DataMember(Name = nameof(ErrorHandlingBehaviour), Order = 105)]
        [JsonConfEditor(
            Label = "Error handling behavior",
            IsRequired = false, 
            HelpText = "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.",
            Hidden = true,
            DefaultValue = ErrorHandlingBehaviour.Continue, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; } = ErrorHandlingBehaviour.Continue;

        /// <summary>
        /// Reports the stored setting, which starts as Continue both through the initializer and
        /// through the editor default.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour { get => ErrorHandlingBehaviourConfig; }
    }

    [DataContract]
    public class ExtendedPermissionsRuleGroup : RuleGroup<ExtendedPermissionsRule>
    {
    }
}
