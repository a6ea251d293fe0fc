/*
 * Extends the trigger-based contract with a call that runs named rules on one object, each paired
 * with a TriggerMatchType, returning nothing.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.VaultModifications;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public interface ITriggerBasedModuleFullTransactional : ITriggerBasedModule
    {
        /// <summary>
        /// Same signature as the method in ITriggerBasedModuleUnsafe, but this interface remains a
        /// separate type.
        /// </summary>
        void ExecuteRulesUnsafe(ObjID obj, Vault vault, IEnumerable<(string RuleName, TriggerMatchType MatchType)> rules);
    }
}
