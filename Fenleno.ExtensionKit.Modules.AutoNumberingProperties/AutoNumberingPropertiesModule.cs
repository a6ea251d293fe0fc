/*
 * Plugs auto-numbering into the property-based module framework, where CalculateRule yields the
 * value for a rule's property on an object. An empty property gets a new number from
 * AutoNumber.Execute, converted into a property value, while a filled property is returned
 * unchanged. Errors raised inside the calculation are wrapped in AutoNumberingException, and no
 * rule is offered for periodic recalculation.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using MFPropertyValueExt = MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;
using NLog;

namespace Fenleno.ExtensionKit.Modules.AutoNumberingProperties
{
    public class AutoNumberingPropertiesModule : PropertyBasedModule<Configuration, AutoNumberingPropertyRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8130;

        public override string Key => "AutoNumberingProperties";

        public override string Name => "Auto Numbering Properties";

        public override string Description => "Define rules for advanced properties auto numbering.";


        public AutoNumberingPropertiesModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {

        }


        protected override TypedValue CalculateRule(ObjVerEx obj, AutoNumberingPropertyRule rule)
        {
            // Checked before the try block because both the logging scope and the wrapping
            // exception read the rule; a null rule therefore surfaces as a plain
            // ArgumentNullException.
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            // Log entries written during the calculation carry the rule name and its
            // BusinessCritical flag.
            using (NLog.ScopeContext.PushProperty("Rules", new[] { rule.Name }))
            using (NLog.ScopeContext.PushProperty(nameof(AutoNumberingPropertyRule.BusinessCritical), rule.BusinessCritical))
            {
                try
                {
                    var config = rule.Value?.Config;
                    if (config == null)
                        throw new ArgumentNullException(nameof(rule));
                    if (obj == null)
                        throw new ArgumentNullException(nameof(obj));

                    var prop = obj.GetProperty(rule.Property);

                    // An already set value is kept, so an object is numbered once and later runs
                    // consume no further numbers from storage.
                    if (prop != null && !prop.IsEmpty())
                        return prop.TypedValue;

                    // The AutoNumber constructor throws when the rule has no numbering type; like
                    // every error in this block, that is wrapped below.
                    var autoNumber = new AutoNumber(rule.Value);

                    var newNum = autoNumber.Execute(obj, rule.Value.Config);

                    var value = autoNumber.CreatePropertyValue(obj, newNum);

                    return value?.TypedValue;
                }
                catch (Exception ex)
                {
                    // Wrap the exception with a clear message of what failed and include 
                    // the original exception so that the exception gets logged by the 
                    // periodical job.
                    throw new AutoNumberingException(rule.Property, obj, ex);
                }
            }
        }



        public override IEnumerable<PropertyBasedRule> GetRulesForPeriodicRecalculation()
        {
            // An empty list means no auto-numbering rule is picked up for periodic recalculation.
            return Array.Empty<AutoNumberingPropertyRule>();
        }
    }
}
