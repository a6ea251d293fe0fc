/*
 * Runs SQL integration rules and turns their results into uncommitted property changes, with an
 * optional rollback query captured at run time. ExecuteRuleInMemory is the entry point: it opens
 * logging scopes, returns an empty result for disabled rules or rules without SQL settings, and
 * otherwise branches on whether a trigger object exists. When the rule has result mappings, each
 * target chosen by SetPropertiesOn gets its own query run, and the mapped values are merged with
 * the static property setters. Without mappings, the execute query runs once, and only the static
 * setters produce modifications. GenerateRollbackQuery builds a SqlRollbackQuery from the source
 * object, and ExecuteRuleRollback later reads that type back from the rollback data's JSON and
 * runs it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.Sql;
using Fenleno.ExtensionKit.Common.Sql.Config;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.SqlIntegration
{
    public class SqlIntegrationModule : IntegrationWithRollbackModule<Config.Configuration, SqlIntegrationRuleGroup, SqlIntegrationRule, Common.Config.Common.AdvancedModuleSettings>
    {
        public SqlIntegrationModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <summary>
        /// The query text and parameters come from the stored rollback data, so they keep the
        /// values resolved at execution time. The query type and timeout are read from the rule's
        /// current settings. The method does nothing when there is no rollback data or the rule has
        /// no rollback query.
        /// </summary>
        protected override void ExecuteRuleRollback(RuleRollback rollback, SqlIntegrationRule rule)
        {
            if (rollback == null || rule?.SqlSettings?.RollbackSqlQuery == null) return;
            var data = JsonConvert.DeserializeObject<SqlRollbackQuery>(rollback.Data);
            // A stored procedure is not called without parameters. A text query still runs, with a
            // null query and null parameters if the data is missing.
            if (rule?.SqlSettings?.RollbackSqlQuery?.QueryType == QueryType.StoredProcedure && (data == null || data.Parameters == null)) return;
            SqlIntegrations.ExecuteQuery(rule.SqlSettings.ConnectionString.Database, rule.SqlSettings.ConnectionString?.GetValue(), data?.Query, data != null ? SqlIntegrations.ToDynamicParameters(data.Parameters) : null, rule.SqlSettings.RollbackSqlQuery.QueryType, rule.SqlSettings.RollbackSqlQuery.TimeoutSeconds);
        }

        /// <summary>
        /// Placeholders are expanded from the source object now, so a later rollback uses the
        /// values the object had when the rule ran. A null source gives a null query text, while
        /// the parameters are still resolved with a null version and vault.
        /// </summary>
        protected override object GenerateRollbackQuery(ObjVerEx source, SqlIntegrationRule matchedRule)
        {
            var parameters = matchedRule?.SqlSettings?.RollbackSqlQuery?.Parameters;
            return new SqlRollbackQuery(source == null ? null : SqlIntegrations.ExpandQueryPlaceholders(source, matchedRule?.SqlSettings?.RollbackSqlQuery?.Query), parameters == null ? null : SqlIntegrations.ResolveParameters(parameters, source?.ObjVer, source?.Vault));
        }

        protected override bool RollbackConfigured(SqlIntegrationRule rule)
        {
            // A null rule or null SQL settings count as no rollback configured.
            return (rule == null ? null : rule.SqlSettings)?.RollbackSqlQuery != null;
        }

        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public override ushort EventId => 8120;

        public override string Key => "Integration";

        public override string Name => "SQL Integration";

        public override string Description => "Define rules for SQL integration.";

        protected override bool AllowExecutionWithoutSource => true;

        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, SqlIntegrationRule rule, TriggerMatchType matchType, ExecutionContext executionContext, int currentUserID = -1)
        {
            // The rule name and BusinessCritical flag are attached to every log entry written
            // during this call, including entries from the helpers below. The using declarations
            // remove them when the method returns.
            using var _ = NLog.ScopeContext.PushProperty("Rules",
                new string[] { rule?.Name });
            using var businessCriticalScope = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            // Built before the enabled check, so a disabled rule or one without SQL settings
            // returns an empty modification set rather than null.
            var ret = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID, null);
            if (rule?.SqlSettings == null || !rule.Enabled) return ret;
            return triggerObj == null ? ExecuteRuleWithoutTriggerObj(rule, ret) : ExecuteRuleWithTriggerObj(triggerObj, vaultSearch, rule, ret, executionContext);
        }

        private UncommittedRuleModifications ExecuteRuleWithTriggerObj(ObjVerEx triggerObj, ObjVerEx vaultSearch, SqlIntegrationRule rule, UncommittedRuleModifications ret, ExecutionContext executionContext)
        {
            try
            {
                Log.Trace("Source object {Obj}, version {ObjVer}, matches rule conditions.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
                // Result mappings decide the path. With mappings, SetModifications runs the query
                // once per target and returns straight away, and the static Properties are merged
                // inside SetProperties. The branch below is only for rules without mappings.
                if (rule.ResultProperties != null && rule.ResultProperties.Any())
                {
                    if (executionContext == ExecutionContext.MFiles)
                    {
                        //In core execution context, retry time-consuming SQL queries before Requesting Vault Changes
                        Retry(triggerObj.ObjID, () => SetModifications(rule, triggerObj, vaultSearch, ret));
                        // Returns here, so the static-property step further down is not reached on
                        // this path.
                        return ret;
                    }
                    SetModifications(rule, triggerObj, vaultSearch, ret);
                    return ret;
                }
                else
                {
                    // Without mappings, the execute query runs once against the trigger object's
                    // version, whatever SetPropertiesOn says, and its result is not read.
                    SqlIntegrations.ExecuteQuery(rule.SqlSettings.ConnectionString.Database, rule.SqlSettings.ConnectionString, rule.SqlSettings.ExecuteQuery, triggerObj.ObjVer, triggerObj.Vault);
                }
                if (rule.Properties != null && rule.Properties.Any())
                {
                    // Only static setters change objects on this path. It runs only after the
                    // query above succeeded.
                    SetPropertyModifications(rule, triggerObj, vaultSearch, ret);
                }
            }
            catch (Exception ex)
            {
                // Failures from either path land here, including failures from the Retry call.
                // Under Continue, the exception is swallowed and ret is returned with whatever
                // modifications were added before the failure. Otherwise the exception is wrapped
                // in SqlRuleException.
                Log.Warn(ex, "Error in rule on source {Obj}, version {ObjVer}.", triggerObj.TryGetObjIDString(),
                    triggerObj.TryGetObjVerString());
            
                if (rule.ErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue)
                    throw new SqlRuleException(rule, ex);
            }

            return ret;
        }

        /// <summary>
        /// The query runs with no object context, and this path never adds modifications, so ret
        /// comes back empty even when the query succeeds.
        /// </summary>
        private static UncommittedRuleModifications ExecuteRuleWithoutTriggerObj(SqlIntegrationRule rule,
            UncommittedRuleModifications ret)
        {
            try
            {
                Log.Trace("Rule {RuleName}, matches execute without source rule conditions.", rule.Name);
                SqlIntegrations.ExecuteQueryWithoutSourceObj(rule.SqlSettings.ConnectionString.Database, rule.SqlSettings.ConnectionString, rule.SqlSettings.ExecuteQuery);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error in executing query without source defined.");

                if (rule.ErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue)
                    throw new SqlRuleException(rule, ex);
            }
            
            return ret;
        }

        private UncommittedRuleModifications SetModifications(SqlIntegrationRule rule, ObjVerEx triggerObj, ObjVerEx vaultSearch, UncommittedRuleModifications ret)
        {
            // SetPropertiesOn picks the targets: the source, the vault search object, or the
            // results of the Specify search with its filters, sort and source exclusion.
            var objs = rule?.SetPropertiesOn.GetObjects(triggerObj, vaultSearch, rule.ExcludeSourceFromVaultSearchResults,
                rule.StaticSpecifySearchFilters, rule.DynamicSpecifySearchFilters, rule.SpecifySearchSort);
            foreach (var targetObj in objs ?? new List<ObjVerEx>())
            {
                // Every target adds one UncommittedModification, which may hold no update when
                // nothing changed.
                ret.Modifications?.Add(SetProperties(rule, triggerObj, targetObj, vaultSearch));
            }
            return ret;
        }

        /// <summary>
        /// The query is run once per target. The object whose version feeds the query comes from
        /// SqlSettings.ValueFrom, which can differ from SetPropertiesOn.
        /// </summary>
        private UncommittedModification SetProperties(SqlIntegrationRule rule, ObjVerEx triggerObj, ObjVerEx target, ObjVerEx vaultSearch)
        {
            var modifications = new UncommittedModification(null, null, null);
            var queryObj = GetQueryObj(rule.SqlSettings, triggerObj, vaultSearch, target);

            var queryResult = SqlIntegrations.ExecuteQueryAndGetResult(rule?.SqlSettings, queryObj, target?.Vault);

            var properties = new List<PropertyValue>();
            foreach (var resultProperty in rule?.ResultProperties ?? new SqlQueryResultProperty[0])
            {
                TypedValue value;
                try
                {
                    value = CreateTypedValueFromSqlResult(rule, resultProperty, target, queryResult);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex,
                        "Error in rule on source {Obj}, version {ObjVer}. Error setting property {Property} value from SQL result set.",
                        triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString(), resultProperty?.Property);

                    // The outcome of a mapping error depends on both settings. If neither the rule
                    // nor the property behaviour is Continue, the rule fails. If the property
                    // behaviour is Continue, this property is skipped. If the rule is Continue but
                    // the property is Stop, the branch below returns an empty modification for
                    // this target, and the values mapped so far are dropped.
                    if (rule != null && rule.ErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue && rule.PropertyErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue)
                        throw new SqlRuleException(rule, new Exception($"Error setting property {resultProperty?.Property}. Stopping rule execution because property error handling behaviour set to Stop.", ex));

                    if (rule != null && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Continue)
                    {
                        Log.Warn(ex,
                            "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.",
                            resultProperty?.Property);
                        value = null;
                    }
                    else
                    {
                        return modifications;
                    }
                }

                // A null value leaves the property out entirely, so it is neither set nor cleared.
                if (value == null)
                    continue;
                
                // Falls back to -1 when the definition lookup yields nothing.
                var propDefId = target?.Vault?.GetPropertyDef(resultProperty?.Property)?.ID ?? -1;
                properties.Add(new PropertyValueClass
                {
                    PropertyDef = propDefId,
                    TypedValue = value,
                    Value = value
                });
                Log.Trace("Value of property {Property} will be set from SQL result set to {PropertyValue}.", resultProperty?.Property, value.DisplayValue);

            }

            // The static setters are appended after the SQL-mapped values, into the same list.
            if (rule?.Properties != null && rule.Properties.Any()) 
                properties = AddStaticProperties(rule, triggerObj, vaultSearch, target, properties);

            // If no value differs from the target's current properties, the modification is
            // returned without an update.
            if (!target.ObjVer.WasAnyPropertyModifiedOrDeleted(target.Properties, properties, null)) 
                return modifications;

            var objForUpdate = new ObjectForUpdate(target.TryGetObjIDString(), properties);

            modifications.ObjectsForUpdate?.Add(objForUpdate);
            return modifications;
        }

        private ObjVer GetQueryObj(SqlSettings ruleSqlSettings, ObjVerEx triggerObj, ObjVerEx vaultSearch, ObjVerEx target)
        {

            // Any value not listed falls back to the trigger object. Specify uses the current
            // target, so each target gets its own query context.
            switch (ruleSqlSettings.ValueFrom)
            {
                case ValueFromExt.Source:
                    return triggerObj.ObjVer;
                case ValueFromExt.VaultSearch:
                    return vaultSearch.ObjVer;
                case ValueFromExt.Specify:
                    return target.ObjVer;
                default:
                    return triggerObj.ObjVer;
            }
        }

        /// <summary>
        /// Configuration errors are thrown as InvalidSqlRuleConfigurationException, and
        /// SetProperties handles them according to the error behaviours.
        /// </summary>
        private TypedValue CreateTypedValueFromSqlResult(SqlIntegrationRule rule, SqlQueryResultProperty property, ObjVerEx target, dynamic result)
        {
            if (property?.Property == null)
            {
                throw new InvalidSqlRuleConfigurationException(rule, "Property not set in mapping");
            }
            var propertyDef = target?.Vault?.GetPropertyDef(property.Property);
            if (propertyDef == null)
            {
                throw new InvalidSqlRuleConfigurationException(rule, "Invalid property in mapping");
            }

            IEnumerable<object> parsedValues = property.GetValue(result);
            // The values are joined with ';' and split again below. Empty items are removed and
            // the rest trimmed. For example, parsed values "A", null and " B " give "A;; B ",
            // which becomes the items "A" and "B". A single value containing ';' becomes several
            // items.
            var propValue = string.Join(";", parsedValues.Select(v => v?.ToString()));

            Log.Trace(
                "Value that will be set to property {Property} using rule {Rule} on object {Obj}, version {ObjVer} is {PropertyValue}.",
                property.Property, rule?.Name, target?.TryGetObjIDString(), target?.TryGetObjVerString(), propValue);
            // Optional object type, class and property ids that are not set are passed on as -1,
            // as are the parent and owner items.
            var settings = new TypedValueObjectSettings
            {
                Items = propValue?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()),
                ItemFormat = null,
                ResultType = property.ResultType,
                VlResultType = property.MapValueListLookupBy,
                OlResultType = property.MapObjectLookupBy,
                Culture = null,
                ResultObjectType = property.ResultObjectType ?? -1,
                ResultObjClass = property.ResultObjectClass ?? -1,
                ResultObjProperty = property.ResultObjectProperty ?? -1,
                CreateIfNotExist = property.CreateIfNotExists,
                ThrowIfAnyItemNotFound = property.ThrowIfAnyItemNotFound,
                ParentItem = -1,
                OwnerItem = -1,
                ItemsSeparator = ";",
                SearchTimeout = property.SearchTimeout
            };
            return Integrations.CreateTypedValue(target.Vault, settings, propertyDef);
        }

        /// <summary>
        /// Each setter picks its own source objects through its own ValueFrom, filters and sort,
        /// independent of the rule's SetPropertiesOn. The list passed in is changed in place and
        /// also returned.
        /// </summary>
        private List<PropertyValue> AddStaticProperties(SqlIntegrationRule rule, ObjVerEx triggerObj, ObjVerEx vaultSearch,
            ObjVerEx target, List<PropertyValue> properties)
        {
            foreach (var staticProperty in rule?.Properties ?? new List<PropertySetterWithUpdateBehavior>())
            {
                var objs = staticProperty?.ValueFrom.GetObjects(triggerObj, vaultSearch,
                    staticProperty.ExcludeSourceFromVaultSearchResults,
                    staticProperty.StaticVaultSearchFilters, staticProperty.DynamicSearchFilters,
                    staticProperty.SpecifySearchSort);
                var propValue = staticProperty?.CreatePropertyValue(objs, target);
                properties.Add(propValue);
            }

            return properties;
        }

        /// <summary>
        /// This is the path for rules without result mappings. Each target receives only the static
        /// properties. Targets with no change add nothing to ret, whereas SetModifications still
        /// adds an empty modification for them.
        /// </summary>
        private void SetPropertyModifications(SqlIntegrationRule rule, ObjVerEx triggerObj, ObjVerEx vaultSearch, UncommittedRuleModifications ret)
        {
            var objs = rule?.SetPropertiesOn.GetObjects(triggerObj, vaultSearch, rule.ExcludeSourceFromVaultSearchResults,
                rule.StaticSpecifySearchFilters, rule.DynamicSpecifySearchFilters, rule.SpecifySearchSort);
            foreach (var targetObj in objs ?? new List<ObjVerEx>())
            {
                var m = new UncommittedModification(null, null, null);
                var properties = AddStaticProperties(rule, triggerObj, vaultSearch, targetObj, new List<PropertyValue>());
                if (!targetObj.ObjVer.WasAnyPropertyModifiedOrDeleted(targetObj.Properties, properties, null))
                {
                    continue;
                }
                m.ObjectsForUpdate?.Add(new ObjectForUpdate(targetObj.TryGetObjIDString(), properties));
                ret.Modifications?.Add(m);
            }
        }
    }
}
