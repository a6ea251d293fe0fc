/*
 * Adds SQL-based calculation to the automatic property framework. The base class calls the
 * CalculateAutoProperty override with an object version and a rule, and the override hands the
 * rule's SQL settings, its target property, the version and its vault to
 * SqlIntegrations.ExecuteSQL and returns that typed value. Rules flagged RecalculateDaily are
 * offered to the base class for periodic recalculation.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.PropertyBuilder;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using SerilogTimings;
using Fenleno.ExtensionKit.VAF.Integrations;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.PropertyBuilder
{
    public class PropertyBuilderModule:AutomaticPropertyModule<Config.PropertyBuilder.Configuration,AutoPropertyBuilderRule, Config.Common.AdvancedModuleSettings>
    {
        public override ushort EventId => 8060;
        public override string Key => "SqlPropertyBuilder";
        public override string Name => "Extended property builder";
        public override string Description => "Define rules for property calculation from SQL.";

        public PropertyBuilderModule(MFiles.VAF.IApplicationLicense license, Config.Configuration config) : base(license, config)
        {
        }

        /// <summary>
        /// Reads this module's section from the whole application configuration, and returns null
        /// when there is no configuration at all.
        /// </summary>
        public sealed override Config.PropertyBuilder.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
        {
            if (appConfig is null)
                return null;
            return appConfig.PropertyBuilder;
        }

        protected override TypedValue CalculateAutoProperty(ObjVerEx obj, AutoPropertyBuilderRule rule)
        {
            if (rule is null)
                throw new ArgumentNullException(nameof(rule));

            if (obj is null)
                throw new ArgumentNullException(nameof(obj));

            // Any null result or exception from ExecuteSQL goes straight back to the base class
            // unchanged.
            return SqlIntegrations.ExecuteSQL(rule.SqlSettings, rule.Property, obj.ObjVer, obj.Vault);
        }

        protected override IEnumerable<PropertyBasedRule> PropertiesForPeriodicRecalculation()
        {
            // A missing Config or Rules list gives an empty array rather than null, and null rule
            // entries are skipped, so callers can enumerate the result without checks.
            return Config?.Rules?.Where(r => r != null && r.RecalculateDaily)??new AutoPropertyBuilderRule[0];
        }
    }
}
