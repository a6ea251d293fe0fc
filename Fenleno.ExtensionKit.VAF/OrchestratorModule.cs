/*
 * Gives the orchestrator the vault application's trigger-based modules by filtering its module
 * list to those implementing ITriggerBasedModule; the constructor only forwards its arguments to
 * the base class.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Modules.Orchestrator;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using MFilesAPI;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF
{
    public class OrchestratorModule : OrchestratorModuleBase
    {
        public OrchestratorModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault vault)
            : base(license, config, env, vaultApplicationClassName, vault)
        {
        }

        public override IEnumerable<ITriggerBasedModule> GetOrchestratedModules()
        {
            var modules = VaultApplication.GetModules();
            if (modules == null)
            {
                // A null module list is returned as null rather than an empty sequence, so callers
                // must check for null.
                return null;
            }
            // LINQ defers this filter, so it runs against the module list each time the result is
            // enumerated.
            return modules.Where(m => m is ITriggerBasedModule).Cast<ITriggerBasedModule>();
        }
    }
}
