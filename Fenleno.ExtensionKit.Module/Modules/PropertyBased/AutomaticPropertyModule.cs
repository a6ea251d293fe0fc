/*
 * Computes property values for automatic-property rules. A derived module supplies the value
 * through CalculateAutoProperty. CalculateRule validates its inputs, makes that call inside NLog
 * scope properties and a debug-level Operation, and keeps a usable result. When the result is
 * missing, it falls back to the rule's static default value. Rules flagged for daily recalculation
 * are exposed separately for periodic runs.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Module.Modules.PropertyBased
{
    public abstract class AutomaticPropertyModule<C, R, A> :
        PropertyBasedModule<C, R, A>
        where C : PropertyBasedModuleConfig<R, A>
        where R : AutomaticPropertyRule
        where A : ExtensionKit.Common.Config.Common.AdvancedModuleSettings, new()
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Derived modules return the computed value here; a null reference, a NULL typed value or
        /// an uninitialized one all count as no result and trigger the default-value fallback.
        /// </summary>
        protected abstract TypedValue CalculateAutoProperty(ObjVerEx obj, R propertyRule);

        /// <inheritdoc />
        protected AutomaticPropertyModule(
            MFiles.VAF.IApplicationLicense license,
            C config,
            EnvironmentsConfiguration env,
            string vaultApplicationClassName,
            Vault permanentVault,
            TaskManager taskManager)
                : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        protected override TypedValue CalculateRule(ObjVerEx obj, R rule)
        {
            if (rule == null) throw new ArgumentNullException(nameof(rule));
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            // The property ID must be resolvable because the static default is built against
            // rule.Property.ID.
            if (rule.Property is null || !rule.Property.IsIDAvailable)
                throw new ArgumentException($"Invalid property", nameof(rule));

            // Kept outside the using blocks so an empty result can still be returned after them
            // when the rule has no static default; the caller may then receive null or a NULL or
            // uninitialized value.
            TypedValue value;

            // Define nlog scopes
            using (NLog.ScopeContext.PushProperty("ModuleName", Name))
            using (NLog.ScopeContext.PushProperty("Rules", new string[] { rule.Name }))
            using (var op = new Operation(_log, $"Executing event-based action for {obj.TryGetObjIDString()}, version {obj.TryGetObjVerString()}", LogLevel.Debug, LogLevel.Debug))
            {
                // Try and calculate the value
                value = CalculateAutoProperty(obj, rule);

                // End operation
                op?.Complete();

                // Got something?
                if (value is object && !value.IsNULL() && !value.IsUninitialized())
                    return value;
            }

            // Use default?
            if (rule.DefaultValue is object && rule.DefaultValue.Mode == MFiles.VAF.Configuration.TypedValueSettingMode.Static)
            {
                // Note that we don't need a tasks manager VAF instance configuration here because we don't have a pseudo object
                // type id to worry about with a static value. Property values just need true property IDs.
                var defaultProperty = rule.DefaultValue.CreateStaticPropertyValue(rule.Property.ID, obj.Vault, true);
                // A default that produces no property value returns null, not the empty calculated
                // value.
                return defaultProperty is null ? null : defaultProperty.TypedValue;
            }

            // No.
            return value;
        }

        /// <summary>
        /// Yields nothing when the config or its rule list is absent, and skips null rule entries.
        /// </summary>
        public override IEnumerable<PropertyBasedRule> GetRulesForPeriodicRecalculation() =>
            Config is object && Config.Rules is object
                ? Config.Rules.Where(r => r!=null && r.RecalculateDaily)
                : Enumerable.Empty<PropertyBasedRule>();

    }
}
