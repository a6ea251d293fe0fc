/*
 * Declares the module's configuration as the trigger-based module config specialized to
 * vault-to-vault sync rule groups, rules and advanced settings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<VaultToVaultSyncRuleGroup, VaultToVaultSyncRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// The getter and setter only pass through to the base, so this override exists to attach
        /// serialization and editor metadata.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<VaultToVaultSyncRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
