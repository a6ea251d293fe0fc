/*
 * Runs one vault-to-vault sync rule against a triggering object. Each call logs in to the target
 * vault described by the rule's connection settings and builds the action class matching the
 * rule's action. It then checks that a create or read rule cannot retrigger itself endlessly and
 * runs the action. Once the login has succeeded, the target session is logged out on every exit
 * path.
 */
using System;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync
{
    /// <summary>
    /// Define rules which when met will create, update, delete or read an object in another vault.
    /// </summary>
    public class VaultToVaultSyncModule : TriggerBasedModuleUnsafe<Configuration, VaultToVaultSyncRuleGroup, VaultToVaultSyncRule, AdvancedModuleSettings>
    {
        #region Logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        public override ushort EventId => 8210;
        public override string Key => "VaultToVaultSync";
        public override string Name => "Vault to Vault";
        public override string Description => "Define rules for vault to vault sync.";

        #region Constructor
        /// <inheritdoc/>
        public VaultToVaultSyncModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, MFilesAPI.Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager) { }
        #endregion


        /// <inheritdoc/>
        protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearch, VaultToVaultSyncRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            // Both scope properties are pushed before the null check, hence the null-conditional
            // access. Log records inside carry the rule name and its business-critical flag.
            using (NLog.ScopeContext.PushProperty("Rules", new[] {rule?.Name}))
            using (NLog.ScopeContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            {


                // A missing rule, or a trigger object without a vault, is treated as not executed
                // rather than as an error.
                if (rule == null || triggerObj?.Vault == null)
                {
                    return false;
                }

                var vaultConnection = rule.VaultConnection;
                // A rule without a connection is a configuration error and throws before any login
                // is attempted.
                if (vaultConnection == null)
                {
                    throw new Exception("Vault connection not configured.");
                }
                // The constructor logs in at once, so server, vault-name or credential failures
                // throw here, outside the try block, with no session to close. The port becomes
                // the endpoint string, and the protocol enum is turned into its sequence name.
                var connection = new ServerVaultApplication(
                    loginType: vaultConnection.LoginType,
                    vaultName: vaultConnection.VaultName,
                    username: vaultConnection.Username,
                    password: vaultConnection.Password,
                    domain: vaultConnection.Domain,
                    protocolSequence: Helpers.ProtocolSequenceToString(vaultConnection.Protocol),
                    networkAddress: vaultConnection.NetworkAddress,
                    endpoint: vaultConnection.Port.ToString(),
                    encryptedConnection: vaultConnection.EncryptedConnection,
                    localComputerName: vaultConnection.LocalComputerName
                );
                // Everything after the login is inside try so that the target session is closed on
                // the early false return and when an action throws.
                try
                {

                IVaultToVaultAction actionInstance;
                
                // Each action gets the logged-in target vault and the rule. A null action and any
                // unrecognized value both throw, so a misconfigured rule surfaces as an error
                // rather than a silent skip.
                switch (rule.Action)
                {
                    case VaultToVaultAction.CreateObject:
                        actionInstance = new CreateObjectAction(connection.Vault, rule);
                        break;
                    case VaultToVaultAction.UpdateObject:
                        actionInstance = new UpdateObjectAction(connection.Vault, rule);
                        break;
                    case VaultToVaultAction.DeleteObject:
                        actionInstance = new DeleteObjectAction(connection.Vault, rule);
                        break;
                    case VaultToVaultAction.ReadObject:
                        actionInstance = new ReadObjectAction(connection.Vault, rule);
                        break;
                    case null:
                        throw new Exception("Action not set in configuration.");
                    default:
                        throw new Exception($"Unsupported action set in configuration: {rule.Action}.");
                }

                // Validation runs after the action object is built but before it executes. A
                // rejected rule returns false without running the action.
                if (!AllowRuleExecution(rule))
                {
                    return false;
                }
                    

                // True is returned only when Execute completes; its exceptions propagate after the
                // finally block logs out.
                actionInstance.Execute(triggerObj, rule);
                return true;
                }
                finally
                {
                    connection.Vault?.LogOutSilent();
                }

            }              
        }

        /// <summary>
        /// Update and delete always pass, while create and read get extra checks. Any other value,
        /// including null, is refused.
        /// </summary>
        public bool AllowRuleExecution(VaultToVaultSyncRule rule)
        {
            switch (rule.Action)
            {
                case VaultToVaultAction.CreateObject:
                    return IsValidCreateConfiguration(rule);
                case VaultToVaultAction.ReadObject:
                    return IsValidReadConfiguration(rule);
                case VaultToVaultAction.UpdateObject:
                    return true;
                case VaultToVaultAction.DeleteObject:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsValidCreateConfiguration(VaultToVaultSyncRule rule)
        {
            // A create rule with no source property passes for any trigger. With one set, it
            // passes only if the trigger is neither ObjectChanged nor ObjectMetadataChanged, or if
            // monitored properties exist. Example: a source property with ObjectChanged and null
            // MonitoredProperties logs the warning and returns false.
            if (rule.CreateObjectAction.PropertyOnSource == null)
            {
                return true;
            }
            if (rule.CreateObjectAction.PropertyOnSource != null)
            {
                if ((rule.Trigger != Trigger.ObjectChanged && rule.Trigger != Trigger.ObjectMetadataChanged) || rule.MonitoredProperties?.Any() == true)
                {
                    return true;
                }
            }

            Logger.Warn("Rule {RuleName} will not be executed because its configuration produce an infinite loop and result in error. \nConsider adding a Monitored property or change the Trigger type in the configuration.", rule?.Name);
            return false;
        }

        public bool IsValidReadConfiguration(VaultToVaultSyncRule rule)
        {
            var trigger = rule.Trigger;

            // Read rules on ObjectChanged or ObjectMetadataChanged need at least one monitored
            // property. All other triggers run unconditionally.
            switch (trigger)
            {
                case Trigger.ObjectChanged:
                case Trigger.ObjectMetadataChanged:
                {
                    // A null MonitoredProperties list behaves like an empty one, because ?.Any()
                    // == true is false for both.
                    if (rule.MonitoredProperties?.Any() == true)
                    {
                        return true;
                    }

                    // Leaving the switch here reaches the warning and the false return below.
                    break;
                }
                default:
                {
                    return true;
                }
            }

            Logger.Warn("Rule {RuleName} will not be executed because its configuration produce an infinite loop and result in error. \nConsider adding a Monitored property or change the Trigger type in the configuration.", rule?.Name);
            return false;
        }
    }
}
