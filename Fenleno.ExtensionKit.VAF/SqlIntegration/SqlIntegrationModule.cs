/*
 * Runs the SQL configured in each SqlIntegrationPropertyRule against vault objects, reached on
 * demand, from an event handler or as a background action. Event-handler and background calls go
 * through ExecuteRule. ExecuteRule checks the rule against the object, then either runs it at once
 * or hands it to ExecuteExtMethod. ExecuteMatchedRule does the work: it picks the object to query,
 * executes the SQL and, when a target property is set and a value comes back, passes the value to
 * UpdatePropertyOnObjectIfChanged. Each of the three entry points wraps its work in a
 * SerilogTimings operation.
 */
using System;

using MFiles.VAF;
using MFiles.VAF.Common;

using MFilesAPI;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.SqlIntegration.Config;
using Fenleno.ExtensionKit.VAF.SqlIntegration;
using Fenleno.VAF.Helpers.Extensions;
using System.Linq;
using SerilogTimings;
using Serilog.Events;

namespace Fenleno.ExtensionKit.VAF.SqlIntegration
{
    /// <summary>
    /// Module providing Sql Integration integration
    /// </summary>
    public class SqlIntegrationModule : RuleBasedModule<Configuration, SqlIntegrationPropertyRule>
    {
        /// <summary>
        /// Initializes the module.
        /// </summary>
        public SqlIntegrationModule(
            ushort eventId,
            string name,
            string prettyName,
            string description,
            IApplicationLicense license,
            Configuration config
        ) : base(
            eventId,
            name,
            prettyName,
            description,
            license,
            config
        ) {
        }


        /// <summary>
        /// Applies one rule to every pair returned by TryGetMatchingObjects, passing each object
        /// and its paired context object to ExecuteMatchedRule with the default user ID of -1.
        /// </summary>
        public override void ExecuteRuleOnDemand(SqlIntegrationPropertyRule rule, Vault vault)
        {            
            // Cancel drops the timing entry and Complete writes it; the using declaration disposes
            // the operation when the method exits.
            using var _ =
                Operation.At(LogEventLevel.Debug).Begin("Executing {Module} scheduled action", Name)
                    .EnrichWith("ModuleName", Name);

            if (rule is null || !rule.Enabled)
            {
                _.Cancel();
                return;
            }

            // A null result is treated as no matches.
            var matchingObjects = TryGetMatchingObjects(rule, vault) ?? new List<(ObjVerEx, ObjVerEx)>();

            if (!matchingObjects.Any())
            {
                _.Cancel();
                return;
            }

            foreach (var (obj, contextObj) in matchingObjects)
            {
                ExecuteMatchedRule(obj, contextObj, rule);
            }

            _.Complete();
        }

        /// <summary>
        /// Runs each rule synchronously through ExecuteRule in the EventHandler context, carrying
        /// the current user's ID through to the property update.
        /// </summary>
        public override void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<SqlIntegrationPropertyRule> rules, int currentUserID)
        {
            using var operation = 
                Operation.At(LogEventLevel.Debug).Begin(
                    "Executing {Module} event handler action for object {Obj}",
                    Name,
                    obj?.UniqueObjectID()
                )
                .EnrichWith("ModuleName", Name);

            if (!Enabled)
            {
                operation.Cancel();
                return;
            }

            // An exception that escapes a rule ends the loop for the remaining rules and is logged
            // as a warning rather than rethrown.
            try
            {
                foreach (var rule in rules ?? new List<SqlIntegrationPropertyRule>())
                {
                    ExecuteRule(obj, rule, Common.ExecutionContext.EventHandler, currentUserID);
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "Error on source object {Obj}.", obj?.UniqueObjectID());
            }
        }

        public override void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<SqlIntegrationPropertyRule> rules)
        {
            using var operation = 
                Operation.At(LogEventLevel.Debug).Begin(
                    "Executing {Module} background action for object {Obj}",
                    Name,
                    objID?.UniqueObjectID()
                )
                .EnrichWith("ModuleName", Name);

            if (!Enabled)
            {
                operation.Cancel();
                return;
            }

            try
            {
                // Loads the object's latest version so that the rules see its current property
                // values.
                var obj = new ObjVerEx(
                    vault,
                    vault.ObjectOperations.GetLatestObjVer(objID, false, false)
                );

                foreach (var rule in rules ?? new SqlIntegrationPropertyRule[0])
                {
                    // No user ID is passed here, so ExecuteRule uses its default of -1.
                    ExecuteRule(obj, rule, Common.ExecutionContext.Background);
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "Error in {Module} module on source object {Obj}.", Name, objID?.UniqueObjectID());
            }

            operation.Complete();
        }       


        /// <summary>
        /// Returns early for a null or disabled rule, or for an object that fails
        /// ObjectMatchesRule. That call also supplies the vault search result used as the
        /// alternative query context. Errors during this check are logged and stop the rule.
        /// </summary>
        public override void ExecuteRule(ObjVerEx trigger, SqlIntegrationPropertyRule rule, Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            ObjVerEx vaultSearchResult = null;
            try
            {
                if (rule == null || !rule.Enabled || !ObjectMatchesRule(rule, trigger, out vaultSearchResult))
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "Error checking rule {Rule} on source {Source}.", rule?.Name, trigger?.UniqueObjectID());
                return;
            }

            if (executionContext == Common.ExecutionContext.EventHandler)
            {
                ExecuteMatchedRule(trigger, vaultSearchResult, rule, currentUserID);
                return;
            }

            if (executionContext == Common.ExecutionContext.Background)
            {
                // Background runs are not executed here. The rule name, trigger, search result and
                // user ID go to ExecuteExtMethod under the name SqlIntegrationRule. Any other
                // context does nothing.
                ExecuteExtMethod("SqlIntegrationRule", new SqlIntegrationModuleExtMethodInput(rule.Name, trigger, vaultSearchResult, currentUserID), trigger.ObjID, trigger.Vault);
            }
        }

        public void ExecuteMatchedRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, SqlIntegrationPropertyRule rule, int userID = -1)
        {       
            try
            {
                Log.Verbose("Source object {Obj} matches rule {Rule}.", triggerObj?.UniqueObjectID(), rule?.Name);

                var sqlSettings = rule.SqlSettings;
                if (sqlSettings is null)
                {
                    return;
                }

                // The query runs against the trigger by default. When SqlSettings.ValueFrom is
                // VaultSearch, it runs against the object found by the rule's vault search
                // instead.
                var context = triggerObj;
                if (rule != null && rule?.SqlSettings?.ValueFrom == Common.Config.ValueFrom.VaultSearch)
                {
                    context = vaultSearchResult;
                }

                TypedValue value = null;
                // With a usable target property, the overload that returns a TypedValue is called;
                // otherwise the query runs for its effect only and value stays null.
                if (rule.Property is MFIdentifier identifier && identifier.IsIDAvailable)
                {
                    value = Integrations.Sql.SqlIntegrations.ExecuteSQL(sqlSettings, rule.Property, context.ObjVer, context.Vault);
                }
                else 
                {
                    Integrations.Sql.SqlIntegrations.ExecuteSQL(sqlSettings, context.ObjVer, context.Vault);
                }

                Log.Information("Executed {QueryType} {Query} triggered by object {Obj}.", sqlSettings.QueryType, sqlSettings.Query, triggerObj?.UniqueObjectID());

                // A null value, whether from having no target property or from the query itself,
                // leaves the object untouched.
                if (value is null)
                {
                    return;
                }
                else 
                {
                    triggerObj.GetProperty(rule.Property);                    

                    // Wraps the query result as a property value for the rule's target property
                    // definition, then hands it with the user ID to
                    // UpdatePropertyOnObjectIfChanged.
                    PropertyValue pv = new PropertyValueClass()
                    {
                        PropertyDef = rule.Property.ID,
                        TypedValue = value,
                        Value = value
                    };
                    UpdatePropertyOnObjectIfChanged(rule, triggerObj, pv, userID);
                }
            }
            catch (Exception exception)
            {
                // Any failure while running the query or saving the result is logged as a warning
                // and not rethrown, so one failing rule does not stop the caller's loop.
                Log.Warning(exception, "Error in rule {Rule} on source {Source}.", rule?.Name, triggerObj?.UniqueObjectID());
            }
        }
               
    }
}
