/*
 * Base for modules whose subclasses compute one property value per rule. CalculateProperty checks
 * its arguments, then runs the subclass's CalculateAutoProperty inside a Debug-level timing
 * operation. If the result is empty, it falls back to the rule's default value when that default
 * is in Calculated mode. Rules flagged for daily recalculation are exposed to the base class for
 * periodic runs.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog.Events;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Common.Core;
using Fenleno.ExtensionKit.Common.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.ExtMethods;

namespace Fenleno.ExtensionKit.Module
{
    public abstract class AutomaticPropertyModule<C, R, A> : PropertyBasedModule<C, R, A> where C : PropertyBasedModuleConfig<R, A> where R : AutomaticPropertyRule where A : ExtensionKit.Common.Config.Common.AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Returning null, a NULL value or an uninitialized value lets CalculateProperty fall back
        /// to the rule's calculated default.
        /// </summary>
        protected abstract MFilesAPI.TypedValue CalculateAutoProperty(MFiles.VAF.Common.ObjVerEx obj, R propertyRule);

        protected AutomaticPropertyModule
        (
            IApplicationLicense license,
            C config,
            EnvironmentsConfiguration env,
            string vaultApplicationClassName,
            Vault permanentVault
        )
        : base(license, config, env, vaultApplicationClassName, permanentVault) {}

        protected override MFilesAPI.TypedValue CalculateProperty(ObjVerEx obj, R rule)
        {
            if(rule == null)
            {
                throw new ArgumentNullException("rule");
            }
            if(obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // A resolved property ID is required because the default value is created for
            // rule.Property.ID.
            if(rule.Property == null || !rule.Property.IsIDAvailable)
            {
                throw new ArgumentException("Invalid property", "rule");
            }

            var result = CalculateAutoPropertyMeasurePerformance(obj, rule);
            // All three forms count as empty and trigger the default-value fallback.
            if(result == null || result.IsNULL() || result.IsUninitialized())
            {
                // Only a Calculated-mode default is applied; in any other mode, or with no
                // default, the empty result is returned unchanged.
                if(rule.DefaultValue != null && rule.DefaultValue.Mode == MFiles.VAF.Configuration.TypedValueSettingMode.Calculated)
                {
                    //Calculate default value
                    var defVTProp = rule.DefaultValue.CreateStaticPropertyValue(rule.Property.ID, obj.Vault, true);
                    // If no property value is created, the method returns null.
                    result = defVTProp?.TypedValue;
                }

            }
            return result;
        }

        protected MFilesAPI.TypedValue CalculateAutoPropertyMeasurePerformance(ObjVerEx obj, R propertyRule)
        {
            //Create operation for timing using Serilog Timings
            using (Operation timer = Operation.At(LogEventLevel.Debug)
                                ?.Begin("Executing event-based action for {ObjId}, version {ObjVer}", obj?.TryGetObjIDString(), obj.TryGetObjVerString())
                                 ?.EnrichWith("ModuleName", this.Name)
                                 ?.EnrichWith("Rules", new[] { propertyRule?.Name }))
            {
                //Try to run action
                var result = CalculateAutoProperty(obj, propertyRule);
                // Complete is reached only when the calculation returns normally; if it throws,
                // the operation is disposed without completion and recorded as abandoned.
                timer?.Complete();
                return result;
            }
        }

        protected override IEnumerable<PropertyBasedRule> PropertiesForPeriodicRecalculation()
        {
            // A missing config or rule list yields an empty sequence, and null rule entries are
            // skipped.
            return Config?.Rules?.Where(r => r != null && r.RecalculateDaily) ?? new R[0];
        }
    }
}
