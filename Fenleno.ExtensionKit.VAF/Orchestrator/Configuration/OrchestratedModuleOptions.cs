using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;

namespace Fenleno.ExtensionKit.VAF.Orchestrator.Configuration
{
    /// <summary>
    /// Provides selectable options from <see cref="OrchestratorModule.GetOrchestratedModuleNames"/>.
    /// </summary>
    internal class OrchestratedModuleOptions : IStableValueOptionsProvider
    {
        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            // Materialized once so the null check and the loop see the same snapshot; a null
            // result yields an empty option list rather than failing the editor.
            var names = OrchestratorModule.GetOrchestratedModuleNames()?.ToList();
            if (names == null)
                yield break;

            foreach (var kv in names)
            {
                // Key is what the configuration stores and Label is only shown, so renaming a
                // module's display text keeps saved selections valid, but changing a key orphans
                // them.
                yield return new ValueOption
                {
                    Label = kv.Value, //Display
                    Value = kv.Key   // Save
                };
            }
        }
    }

    /// <summary>
    /// Provides selectable options from the trigger, property and file based rules
    /// of an orchestrated module, using a selected orchestrated module's internal key as an argument.
    /// </summary>
    internal class OrchestratedRuleOptions : IStableValueOptionsProvider
    {
        private readonly string _moduleKey; // To be passed from ValueOptionsAttributeExt

        /// <summary>
        /// moduleKey comes from ValueOptionsAttributeExt.Arg and may be null.
        /// </summary>
        public OrchestratedRuleOptions(string moduleKey)
        {
            _moduleKey = moduleKey;
        }

        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            // Each rule source may return null and is treated as empty; options appear trigger
            // rules first, then property, then file rules, with duplicates kept.
            var rules = OrchestratorModule.GetTriggerBasedOrchestratedModuleRules(_moduleKey)?.ToList()
                ?? new List<KeyValuePair<string, string>>();
            rules.AddRange(OrchestratorModule.GetPropertyBasedOrchestratedModuleRules(_moduleKey)?.ToList()
                ?? new List<KeyValuePair<string, string>>());
            rules.AddRange(OrchestratorModule.GetFileBasedOrchestratedModuleRules(_moduleKey)?.ToList()
                ?? new List<KeyValuePair<string, string>>());

            if (!rules.Any())
                yield break;

            foreach (var kv in rules)
            {
                yield return new ValueOption
                {
                    Label = kv.Value, //Display
                    Value = kv.Key // Save
                };
            }
        }
    }
}
