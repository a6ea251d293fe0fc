/*
 * Computes automatic property values from macro rules. Each rule's Value template is expanded
 * against the object with the parser sets held in Parsers, and the resulting text is converted to
 * the target property's data type. Parsers is built from the application configuration when the
 * module is constructed. It is rebuilt on a configuration update when the enable flag or the
 * parser settings change. Validate reports an error when translation is switched on but no
 * translation parser could be created, and rules with a date-format expression that ask for daily
 * recalculation are offered for periodic recalculation.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.MacroProperties;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.BeforeExpansion;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.VAF.MacroProperties
{
    public class MacroPropertiesModule : AutomaticPropertyModule<VAF.Config.MacroProperties.Configuration, MacroPropertyRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8050;

        public override string Key => "MacroProperties";

        public override string Name => "Extended auto properties";

        public override string Description => "Define rules for advanced auto properties calculation.";

        /// <summary>
        /// OnConfigUpdate replaces this whole instance rather than editing its lists. Validate and
        /// CalculateAutoProperty use null-conditional access, so a null value does not throw there.
        /// </summary>
        public MacoPropertiesParsers Parsers { get; set; }

        public MacroPropertiesModule(IApplicationLicense license, VAF.Config.Configuration config, Vault vault) : base(license, config)
        {
            Parsers = new MacoPropertiesParsers(vault, GetConfigFromAppConfig(config));
        }

        public override IEnumerable<ValidationFinding> Validate(VAF.Config.MacroProperties.Configuration config)
        {
            var result = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

            // No error is added unless the module is enabled, translation is switched on, and an
            // existing parser set has no TranslateParser. If Parsers is null, the last comparison
            // is null != false, which is true, so the method returns without adding an error.
            if (config == null || !config.Enabled
                || config.ExpressionParsers?.Translate?.Enabled != true
                || Parsers?.GetAll()?.Any(p => p is TranslateParser) != false)
                return result;

            result.Add(new ValidationFinding(ValidationFindingType.Error, "Macro Properties", "Translation expression parser has not been initialized properly and will be disabled."));

            return result;
        }

        public sealed override VAF.Config.MacroProperties.Configuration GetConfigFromAppConfig(VAF.Config.Configuration appConfig)
        {
            return appConfig?.MacroProperties;
        }

        public override void OnConfigUpdate(Vault vault, VAF.Config.MacroProperties.Configuration oldConfig, VAF.Config.MacroProperties.Configuration newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);

            try
            {
                // The parsers are rebuilt when Enabled differs or the parser settings are not
                // equal. If the old ExpressionParsers is null, Equals is skipped and the null
                // result also triggers a rebuild. If the rebuild throws, a warning is logged and
                // the previous Parsers stays in use.
                if (oldConfig?.Enabled != newConfig?.Enabled || oldConfig?.ExpressionParsers?.Equals(newConfig?.ExpressionParsers) != true)
                    Parsers = new MacoPropertiesParsers(vault, newConfig);
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "Error initializing macro properties parsers.");
            }
        }

        protected override MFilesAPI.TypedValue CalculateAutoProperty(ObjVerEx obj, MacroPropertyRule rule)
        {
            // These log properties are pushed before the null checks, and they use ?. so a null
            // rule pushes null values instead of throwing here.
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            {
                if (rule == null)
                    throw new ArgumentNullException(nameof(rule));

                if (obj== null)
                    throw new ArgumentNullException(nameof(obj));

                // When a rule has no advanced settings, the Complex referencing type is used. If
                // Parsers is null, null parser lists are passed on.
                var expanded = obj.Parse(rule.Value, rule.AdvancedModuleSettings?.ExpressionType ?? PropertyReferencingType.Complex, 
                    Parsers?.BeforeExpansionParsers, Parsers?.AfterExpansionParsers);


                var propDef = obj.Vault?.PropertyDefOperations?.GetPropertyDef(rule.Property);

                // The exception message names rule.Property, so the rule pointing at an unknown
                // property can be found.
                if (propDef == null)
                    throw new Exception($"Unrecognized property: {rule.Property}.");

                // The expanded value is converted to the property's data type, and the property's
                // value list ID is passed along for the conversion.
                var result = Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertFromNetType.ConvertTo(expanded, propDef.DataType, obj.Vault, valueListID: propDef.ValueList);

                Log.Verbose("Parsed expression {PropExpression} for property {PropID} on object {Obj}.", rule.Value, propDef.ID, (object)obj.UniqueObjectID());

                return result;
            }
        }

        protected override IEnumerable<PropertyBasedRule> PropertiesForPeriodicRecalculation()
        {
            // A rule is offered only if it asks for daily recalculation and a new DateFormatParser
            // finds a date-format expression in its template. This check does not depend on
            // whether that parser is enabled in the configuration. A null configuration or rule
            // list yields an empty list.
            var dateFormatParser = new DateFormatParser();
            return Config?.Rules?.Where(r => r?.RecalculateDaily == true && dateFormatParser.ContainsExpression(r.Value))?.ToList()
                ?? new List<MacroPropertyRule>();
        }
    }
}
