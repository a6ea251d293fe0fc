using System.Reflection;
using System.Runtime.ExceptionServices;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;

namespace Fenleno.ExtensionKit.Tests
{
    // The licence stand-in refuses, so a module's public rule entries stop at its Enabled check. Tests go in at
    // the module's own step right after that check: ExecuteAndCommitLogic (trigger-based modules, with the rule
    // and objects ExecuteAndCommit would hand it) and CalculateAndSaveProperties (property-based modules).
    internal static class RuleStep
    {
        public static CommittedRuleVaultModifications CommitRule(this IEKModule module, Vault vault, string triggerObjVerString, string vaultSearchObjVerString, string ruleName, ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
        {
            var trigger = string.IsNullOrWhiteSpace(triggerObjVerString) ? null : ObjVerEx.Parse(vault, triggerObjVerString);
            var search = string.IsNullOrWhiteSpace(vaultSearchObjVerString) ? null : ObjVerEx.Parse(vault, vaultSearchObjVerString);
            var rule = Invoke(module, "GetRule", ruleName);
            return (CommittedRuleVaultModifications)Invoke(module, "ExecuteAndCommitLogic", trigger, search, rule,
                trigger is null ? TriggerMatchType.None : TriggerMatchType.Source, executionContext, eventType, currentUserID);
        }

        public static bool CalculateAndSaveProperties(this IEKModule module, ObjVerEx obj, int currentUserID, object rules)
            => (bool)Invoke(module, "CalculateAndSaveProperties", obj, currentUserID, rules);

        private static object Invoke(object module, string step, params object[] args)
        {
            try
            {
                return module.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(module, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
