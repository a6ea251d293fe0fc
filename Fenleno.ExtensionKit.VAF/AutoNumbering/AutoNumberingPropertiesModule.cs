/*
 * Hooks auto numbering into property calculation. For each rule it fills the rule's property only
 * when the object has no value yet, using a fresh AutoNumber built from the rule's value. Any
 * failure is wrapped in an exception naming the property and the object's unique ID. The rule name
 * and business-critical flag are pushed into the Serilog log context for the call.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using Serilog.Context;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.AutoNumbering;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.AutoNumbering
{
    public class AutoNumberingPropertiesModule : PropertyBasedModule<Config.AutoNumbering.Configuration, AutoNumberingPropertyRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8130;
        public override string Key => "AutoNumberingProperties";
        public override string Name => "Extended auto numbering properties";
        public override string Description => "Define rules for advanced properties auto numbering.";

        public AutoNumberingPropertiesModule(IApplicationLicense license, Config.Configuration config) : base(license, config) { }

        /// <summary>
        /// A null application configuration yields a null module configuration.
        /// </summary>
        public sealed override Config.AutoNumbering.Configuration GetConfigFromAppConfig(Config.Configuration appConfig) => appConfig?.AutoNumberingProperties;

        protected override TypedValue CalculateProperty(ObjVerEx obj, AutoNumberingPropertyRule rule)
        {
            //Add rule to the log context
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                try
                {
                    var config = rule?.Value?.Config;

                    if (config == null) { throw new ArgumentNullException(nameof(rule)); }
                    if (obj == null) { throw new ArgumentNullException(nameof(obj)); }

                    var autonumber = obj.GetProperty(rule.Property);

                    // An existing non-empty value is returned unchanged, so an object keeps its
                    // number when recalculated and no new number is drawn.
                    if (autonumber != null && !autonumber.IsEmpty()) { return autonumber?.TypedValue; }

                    var an = new AutoNumber(rule.Value);
                    var val = an.Execute(obj, rule.Value.Config);

                    var value = an.CreatePropertyValue(obj, val);

                    return value?.TypedValue;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error setting auto number for property {rule?.Property} on object {obj?.UniqueObjectID()}.", ex);
                }
            }
        }

        /// <summary>
        /// An empty array, so periodic recalculation has no auto numbering rules to process.
        /// </summary>
        protected override IEnumerable<PropertyBasedRule> PropertiesForPeriodicRecalculation() => new AutoNumberingPropertyRule[] { };
    }
}
