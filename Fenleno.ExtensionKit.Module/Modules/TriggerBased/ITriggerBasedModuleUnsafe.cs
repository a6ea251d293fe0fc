/*
 * Extends the trigger-based contract with one call that runs named rules on an object, each with a
 * TriggerMatchType.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public interface ITriggerBasedModuleUnsafe : ITriggerBasedModule
    {
        void ExecuteRulesUnsafe(ObjID obj, Vault vault, IEnumerable<(string RuleName, TriggerMatchType MatchType)> rules);
    }
}
