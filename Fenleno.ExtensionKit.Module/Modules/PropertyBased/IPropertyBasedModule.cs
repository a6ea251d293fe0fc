/*
 * Declares what a property-based module offers beyond IEKModule. It hands out PropertyBasedRule
 * sets for on-demand, periodic and orchestrated use. It also runs recalculation against a vault.
 * The interface does not tie a rule set to its run method. Callers make that pairing by name.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.VaultModifications;

namespace Fenleno.ExtensionKit.Module.Modules.PropertyBased
{
    using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext; // inside the namespace so it wins over Fenleno.ExtensionKit.Module.ExecutionContext (older generation)
    public interface IPropertyBasedModule : IEKModule
    {
        IEnumerable<PropertyBasedRule> GetRulesForOnDemandRecalculation();
        IEnumerable<PropertyBasedRule> GetRulesForPeriodicRecalculation();
        void RecalculatePeriodic(Vault permanentVault);
        /// <summary>
        /// cancelFunction defaults to null, so callers may omit it; unlike the trigger-based
        /// delegate, it takes no arguments.
        /// </summary>
        void RecalculateOnDemand(Vault permanentVault, Func<bool> cancelFunction = null);
        IEnumerable<PropertyBasedRule> GetOrchestratedRules();
        /// <summary>
        /// Takes both a trigger object and a vault search result, and returns OperationResult
        /// rather than the trigger-based OperationResultObject.
        /// </summary>
        OperationResult OrchestrateRule(PropertyBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExecutionContext executionContext);
    }
}
