/*
 * Runs SQL integration rules whose settings come from the SqlIntegration section of the
 * application configuration. The protected ExecuteRule is the entry point and chooses a path by
 * execution context. The direct path calls the public overload in place, with workflow changes and
 * retry both off. The non-transactional path hands the rule name, both objects and the user ID to
 * an extension method instead. The public overload runs the query against either the trigger
 * object or the vault search result, and can write the returned value back to a property.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using System;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Sql;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Integrations.SqlIntegration
{
    public class SqlIntegrationModule : TriggerBasedModule<Config.Sql.Configuration, SqlIntegrationRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8120;

        public override string Key => "Integration";

        public override string Name => "SQL integration";

        public override string Description => "Define rules for SQL integration.";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="license"></param>
        /// <param name="config"></param>
        public SqlIntegrationModule(IApplicationLicense license, Config.Configuration config) : base(license, config) { }

        /// <summary>
        /// Get config from appConfig.
        /// </summary>
        /// <param name="appConfig"></param>
        /// <returns></returns>
        public sealed override Config.Sql.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
        {
            // A null appConfig yields null through the null-conditional rather than throwing.
            return appConfig?.SqlIntegration;
        }

        /// <summary>
        /// Executes the rule
        /// </summary>
        /// <param name="triggerObj"></param>
        /// <param name="vaultSearchResult"></param>
        /// <param name="rule"></param>
        /// <param name="executionContext"></param>
        /// <param name="currentUserID"></param>
        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, SqlIntegrationRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            // A missing trigger object, a missing rule or a disabled rule ends the call silently.
            if (triggerObj == null || rule == null || !rule.Enabled)
                return;

            if (executionContext == ExecutionContext.Direct)
            {
                ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID, false, false);
                return;
            }

            // Any context other than Direct or NonTransactional falls through and the rule is not
            // run.
            if (executionContext == ExecutionContext.NonTransactional)
            {
                // Only the rule's name travels in the input, not the rule object; the call is
                // dispatched under the name SqlIntegrationRule against the trigger object's ID and
                // vault.
                ExecuteExtMethod("SqlIntegrationRule", new SqlIntegrationModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
                return;
            }
        }

        /// <summary>
        /// Executes the rule
        /// </summary>
        /// <param name="triggerObj"></param>
        /// <param name="vaultSearchResult"></param>
        /// <param name="rule"></param>
        /// <param name="userID"></param>
        public void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, SqlIntegrationRule rule, int userID,
            bool workflowChangesAllowed, bool retry)
        {
            // The pushed log properties are removed when the using blocks end, including on the
            // early return below; rule may be null here, hence the null-conditionals.
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (triggerObj == null || rule?.SqlSettings == null)
                    return;

                try
                {
                    Log.Verbose("Source object {Obj} matches rule.", triggerObj.UniqueObjectID());

                    // Find object starting from search result.
                    var obj = rule.SqlSettings?.ValueFrom == ValueFrom.VaultSearch ? vaultSearchResult : triggerObj;

                    // The value stays null unless the rule names a property with an available ID,
                    // and a null value skips the write-back below.
                    TypedValue result = null;
                    // Execute the integration
                    if (rule.Property?.IsIDAvailable == true)
                    {
                        result = SqlIntegrations.ExecuteSQL(rule.SqlSettings, rule.Property, obj?.ObjVer, obj?.Vault);
                    }
                    else
                    {
                        // With no target property, the query still runs but anything it produces
                        // is ignored.
                        SqlIntegrations.ExecuteSQL(rule.SqlSettings, obj?.ObjVer, obj?.Vault);
                    }

                    Log.Information("Executed {QueryType} {Query} triggered by object {Obj}.",
                        rule.SqlSettings.QueryType, rule.SqlSettings.Query, triggerObj.UniqueObjectID());

                    // Insert result to property
                    if (result == null) return;
                    // The property to update is the rule's property, and the SQL result is
                    // assigned to both TypedValue and Value.
                    PropertyValue updatedValue = new PropertyValue()
                    {
                        PropertyDef = rule.Property.ID,
                        TypedValue = result,
                        Value = result
                    };

                    // When retry is set, the update is wrapped in Retry and keyed by the target
                    // object's ID.
                    if (retry)
                    {
                        // Edit the object
                        Retry(obj?.ObjID, () => UpdatePropertyOnObjectIfChanged(rule, obj, updatedValue, userID, workflowChangesAllowed));
                    }
                    else
                    {
                        UpdatePropertyOnObjectIfChanged(rule, obj, updatedValue, userID, workflowChangesAllowed);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged as warnings with the trigger object's ID and are not
                    // rethrown, so one failing rule does not stop the caller.
                    Log.Warning(ex, "Error in rule on source {Source}.", triggerObj.UniqueObjectID());
                }
            }
        }
    }
}
