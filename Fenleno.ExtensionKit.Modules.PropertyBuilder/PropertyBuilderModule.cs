/*
 * Computes automatic property values from SQL: the calculation override hands a rule's SQL
 * settings and target property to SqlIntegrations. The list for periodic recalculation keeps only
 * the rules marked for daily recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyBuilder.Config;
using Fenleno.ExtensionKit.Common.Sql;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;

namespace Fenleno.ExtensionKit.Modules.PropertyBuilder
{
    public class PropertyBuilderModule : AutomaticPropertyModule<Config.Configuration, Config.AutoPropertyBuilderRule, AdvancedModuleSettings>
    {
        public override ushort EventId { get; } = 8060;
        public override string Key { get; } = "SqlPropertyBuilder";
        public override string Name { get; } = "Property Builder";
        public override string Description { get; } = "Define rules for property calculation from SQL.";
        /// <summary>
        /// Passes every dependency straight to the base module and keeps no state of its own.
        /// </summary>
        public PropertyBuilderModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }
        /// <summary>
        /// Checks both arguments, then returns the TypedValue that SqlIntegrations produces from
        /// the rule's SQL settings and property for this object's version and vault.
        /// </summary>
        protected override TypedValue CalculateAutoProperty(ObjVerEx obj, Config.AutoPropertyBuilderRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            return SqlIntegrations.ExecuteQueryAndSetProperty(rule.SqlSettings, rule.Property, obj.ObjVer, obj.Vault);
        }
    public override IEnumerable<Fenleno.ExtensionKit.Common.Config.Common.Rules.PropertyBasedRule> GetRulesForPeriodicRecalculation()
    {
        // A null configuration, a null rule list and null rule entries are all skipped; with no
        // configuration or no rules, an empty array comes back. The filter runs lazily, when the
        // caller enumerates the result.
        return Config?.Rules?.Where(r => r != null && r.RecalculateDaily) 
               ?? new AutoPropertyBuilderRule[0];
    }
    }
}
