using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using SerilogTimings;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync
{
    /// <summary>
    /// Vault to vault sync module.
    /// </summary>
    /// <seealso cref="TriggerBasedModule{TConfiguration, TGroup, TRule, TModuleSettings}"/>
    public class VaultToVaultSyncModule : TriggerBasedModule<Config.Configuration, VaultToVaultSyncRuleGroup, VaultToVaultSyncRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Gets the module MFEventHandler ID. This must be unique for the VAF application.
        /// </summary>
        /// <value>
        /// The event ID.
        /// </value>
        public override ushort EventId => 8210;

        /// <summary>
        /// Gets the key (or path) of the module, by which it is referenced in the configuration.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public override string Key => "VaultToVaultSync";

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name => "Vault to vault sync";

        /// <summary>
        /// Gets the description of the module.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description => "Define rules for vault to vault sync.";

        /// <summary>
        /// Initializes a new instance of the <see cref="VaultToVaultSyncModule"/> class.
        /// </summary>
        /// <param name="license">The application license.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="vaultApplicationClassName">Name of the vault application class.</param>
        /// <param name="permanentVault">The permanent vault.</param>
        public VaultToVaultSyncModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, MFilesAPI.Vault permanentVault) : base(license, config, env, vaultApplicationClassName, permanentVault)
        {
        }

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="triggerObj">The trigger object.</param>
        /// <param name="vaultSearchResult">The vault search result.</param>
        /// <param name="rule">The rule.</param>
        /// <returns><code>true</code> if the rule was executed; <code>false</code> otherwise.</returns>
        protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, VaultToVaultSyncRule rule, Fenleno.ExtensionKit.Module.ExecutionContext executionContext, int currentUserID = -1)
        {
            // Missing trigger, missing rule or a disabled rule counts as not executed, in every
            // context.
            if (!(triggerObj != null && rule != null && rule.Enabled))
                return false;

            // Any context other than Sync or Async falls through and reports success without
            // running the rule.
            switch (executionContext)
            {
                case Fenleno.ExtensionKit.Module.ExecutionContext.Sync:
                    return ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID);
                case Fenleno.ExtensionKit.Module.ExecutionContext.Async:
                    // The async path runs through the extension method registered under this name,
                    // so that name must stay in step with the registration; the rule travels by
                    // name and is looked up again there.
                    var result = ExecuteExtMethod<VaultToVaultSyncModuleExtMethodInput>("VaultToVaultSyncRule", new VaultToVaultSyncModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
                    // The extension method returns text; only a result that parses as "true"
                    // counts as executed, so empty, null or unparsable output means false.
                    return !string.IsNullOrWhiteSpace(result) && bool.TryParse(result, out var executed) && executed;
            }

            return true;
        }

        /// <summary>
        /// Executes a rule without regards to whether it is external access or not.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="searchResult"></param>
        /// <param name="rule"></param>
        /// <param name="currentUserID">The current user ID.</param>
        /// <returns>
        ///   <code>true</code> if the rule was successfully executed; <code>false</code> otherwise.
        /// </returns>
        public bool ExecuteRule(ObjVerEx source, ObjVerEx searchResult, VaultToVaultSyncRule rule, int currentUserID = (-1))
        {
            // Both log properties are pushed before the null check so that even early exits carry
            // the rule name, which may itself be null.
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            {
                // Returns false without throwing when there is nothing to act on, unlike a missing
                // connection or action below, which throw.
                if (rule == null || source?.Vault == null) return false;
                var conn = rule.VaultConnection;
                if(conn == null)
                    throw new Exception("Vault connection not configured.");

                // A new target vault connection is opened on every call, so on-demand runs connect
                // once per matching object.
                var targetVault = new ServerVaultApplication(conn.LoginType, conn.VaultName, conn.Username, conn.Password, conn.Domain, conn.Protocol.ProtocolSequenceToString(), conn.NetworkAddress, conn.Port.ToString(), conn.EncryptedConnection, conn.LocalComputerName);
                try
                {
                // Exactly one action runs per call; the null case is checked after the known
                // actions so that it gets its own message.
                if (rule.Action == VaultToVaultAction.CreateObject)
                {
                    var action = new CreateObjectAction(targetVault.Vault, rule);
                    action.Execute(source);
                }else if (rule.Action == VaultToVaultAction.UpdateObject)
                {
                    var action = new UpdateObjectAction(targetVault.Vault, rule);
                    action.Execute(source);
                }else if (rule.Action == VaultToVaultAction.DeleteObject)
                {
                    var action = new DeleteObjectAction(targetVault.Vault, rule);
                    action.Execute(source);
                }else if (rule.Action == null)
                {
                    throw new Exception("Action not set in configuration.");
                }else
                {
                    // Any newly added enum value throws here until it gets its own branch.
                    throw new Exception($"Unsupported action set in configuration: {rule.Action}.");
                }
                // True only after the action returned without throwing; action failures reach the
                // caller as exceptions.
                return true;
                }
                finally
                {
                    targetVault.Vault?.LogOutSilent();
                }
            }
        }

        /// <summary>
        /// Executes the rule on demand.
        /// </summary>
        /// <param name="rule">The rule.</param>
        protected override void ExecuteRuleOnDemand(VaultToVaultSyncRule rule, MFilesAPI.Vault permanentVault, Func<VaultToVaultSyncRule, bool> cancelFunction = null)
        {
            // Make sure that the rule is enabled
            if (rule == null || !rule.Enabled)
                return;

            // Start a timer.
            using (var timer = Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} on-demand action", Name)?.EnrichWith("ModuleName", Name)?.EnrichWith("Rules", new[] { rule }))
            {
                // Get the objects.
                var objects = TryGetMatchingObjects(rule, permanentVault, true)?.ToList() ?? new List<(ObjVerEx source, ObjVerEx searchResult)>();

                // If cancelled -> complete the timer and cancel the transaction
                if (IsCanceled(rule, cancelFunction))
                {
                    // Cancellation after the search abandons the timing rather than logging it as
                    // complete.
                    timer?.Cancel();
                    return;
                }

                // An empty result still completes the timer so the run is logged with its
                // duration.
                if (!objects.Any())
                {
                    timer?.Complete();
                    return;
                }

                foreach (var (source, searchResult) in objects)
                {
                    // Retry the execution if deadlocked
                    try
                    {
                        // Cancellation is checked before each object, so a stop takes effect
                        // between objects and never part-way through one.
                        if (IsCanceled(rule, cancelFunction))
                        {
                            timer?.Cancel();
                            return;
                        }

                        // The rule runs with the default user ID here, since no user drives an
                        // on-demand run.
                        Retry(source?.ObjID, () => ExecuteRule(source, searchResult, rule));
                    }
                    catch (Exception e)
                    {
                        // A failure on one object, after retries, is logged and the loop goes on
                        // to the rest; the exception does not stop the run.
                        Log.Warning(e, "Error in rule on source {Obj}, version {ObjVer}.", source?.TryGetObjIDString(), source.TryGetObjVerString());
                    }
                }

                // Complete the timer.
                timer?.Complete();
            }
        }
    }
}
