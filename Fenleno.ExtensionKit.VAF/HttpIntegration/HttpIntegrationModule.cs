/*
 * Sends HTTP requests when rules fire and turns each response into uncommitted property and file
 * changes for the trigger object or the vault-search result. ExecuteRuleInMemory gets credentials
 * from the rule's group, calls HttpIntegrations.Invoke, reads the whole response body, and queues
 * an ObjectForUpdate only when files or changed property values result. When a rule has rollback
 * settings, GenerateRollbackQuery resolves them into HttpRollbackData while the source object is
 * at hand. ExecuteRuleRollback reads that data back as JSON and sends it through the permanent
 * vault. All requests share one HttpClient and the logging flags from the advanced settings.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions;
using Fenleno.ExtensionKit.Modules.HttpIntegration.HttpProperties;
using Fenleno.ExtensionKit.Modules.HttpIntegration.HttpFiles;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.HttpIntegration
{
    public class HttpIntegrationModule : IntegrationWithRollbackModule<Modules.HttpIntegration.Config.Configuration, HttpIntegrationRuleGroup, HttpIntegrationRule, Modules.HttpIntegration.Config.AdvancedModuleSettings>
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private System.Net.Http.HttpClient _httpClient;

        public HttpIntegrationModule(IApplicationLicense license, Modules.HttpIntegration.Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            // Every HTTP call in this process is limited to TLS 1.2 from here on, because this
            // setting is process-wide and not only for this module.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // One client is shared by all rules and requests from this module, so connections can
            // be reused instead of opening a new client for each object.
            _httpClient = new HttpClient();
        }

        public override ushort EventId => 8140;

        public override string Key => "HttpIntegration";

        public override string Name => "HTTP Integration";

        public override string Description => "Define rules for HTTP integration.";

        /// <summary>
        /// Called by the vault application with its whole old and new configuration.
        /// </summary>
        public void Update(VaultApplication app, VAF.Config.Configuration old, VAF.Config.Configuration @new)
        {
            // Only the HttpIntegration section and the environments are passed on; a null app or
            // configuration passes null through.
            OnConfigUpdate(app?.PermanentVault, old?.HttpIntegration, @new?.HttpIntegration, @new?.Environments);
        }

        public IEnumerable<ValidationFinding> Validate(VAF.Config.Configuration config)
        {
            return Validate(config?.HttpIntegration);
        }

        public void BeforeRollbackTransaction(EventHandlerEnvironment env)
        {
            // The transaction ID's display value selects which stored rollbacks belong to this
            // transaction; a null environment passes null.
            RollbackEventHandler(env?.CurrentTransactionID?.DisplayValue);
        }

        /// <summary>
        /// The tuple is (log requests, log responses), both false when the configuration or
        /// advanced settings are missing; it is read on each use, so a configuration update applies
        /// to the next request.
        /// </summary>
        private (bool, bool) LogFlags => (Config?.AdvancedSettings?.LogRequests ?? false, Config?.AdvancedSettings?.LogResponses ?? false);

        private Credentials GetCredentials(HttpIntegrationRule rule, ObjVerEx obj)
        {
            // Credentials belong to the rule group that holds the rule, not to the rule itself; a
            // group without credentials yields null.
            var credentials = (Config?.GetRuleGroup(rule) as HttpIntegrationRuleGroup)?.Credentials;
            if (credentials == null) return null;
            // OAuth2 credentials are converted against obj, which is null during a rollback whose
            // source object could not be loaded.
            return new Credentials(credentials.BasicServiceCredentials.Convert(), credentials.ApiKeyServiceCredentials.Convert(), credentials.OAuth2ServiceCredentials.Convert(obj));
        }

        protected override bool RollbackConfigured(HttpIntegrationRule rule)
        {
            // Rollback counts as configured as soon as the settings object exists, whatever its
            // URL or method.
            return rule?.RollbackHttpSettings != null;
        }

        protected override object GenerateRollbackQuery(ObjVerEx source, HttpIntegrationRule matchedRule)
        {
            var rollbackSettings = matchedRule?.RollbackHttpSettings;
            if (rollbackSettings == null || source == null) return null;
            // URL, parameters, headers and body are resolved now, because at rollback time the
            // object may be gone or changed; the expanded URL is trimmed and null parameter or
            // header entries are skipped.
            return new HttpRollbackData
            {
                BaseUrl = source.ExpandPlaceholderText(rollbackSettings.URL ?? String.Empty, true, false)?.Trim(),
                QueryParams = rollbackSettings.QueryParameters?.Where(p => p != null).Select(p => p.ToKeyValuePair(source)).ToList(),
                Headers = rollbackSettings.Headers?.Where(p => p != null).Select(p => p.ToKeyValuePair(source)).ToList(),
                Timeout = rollbackSettings.RequestTimeout,
                Body = rollbackSettings.GetBody(source, rollbackSettings.RemoveEmptyBodyElements),
                Type = source.ObjID.Type,
                ID = source.ObjID.ID
            };
        }

        protected override void ExecuteRuleRollback(RuleRollback rollback, HttpIntegrationRule rule)
        {
            var rollbackSettings = rule?.RollbackHttpSettings;
            if (rollback == null || rollbackSettings == null) return;
            var data = JsonConvert.DeserializeObject<HttpRollbackData>(rollback.Data);
            // Stored data that deserializes to null, such as the JSON text null, ends the rollback
            // without a request.
            if (data == null) return;
            // The credentials (OAuth2 authorization URL) are resolved from the last committed version of the
            // source object where it still exists; an object created in the rolled back transaction has none.
            ObjVerEx source = null;
            try
            {
                var objID = new ObjID();
                objID.SetIDs(data.Type, data.ID);
                source = new ObjVerEx(PermanentVault, PermanentVault.ObjectOperations.GetLatestObjVer(objID, false, false));
            }
            catch (Exception ex)
            {
                // Failure is logged only at trace level and source stays null, so the rollback
                // request is still sent.
                Log.Trace(ex, "Source object of rollback of rule {Rule} not found.", rule.Name);
            }
            // Method and body type come from the rule's current settings, while URL, headers and
            // body come from the stored data; the response is disposed after its status code is
            // logged.
            using (var response = HttpIntegrations.Invoke(PermanentVault, _httpClient, GetCredentials(rule, source), rollbackSettings.Method, (rollbackSettings.BodyType, data.Body), data, LogFlags))
                Log.Trace("Rollback request of rule {Rule} returned {StatusCode}.", rule.Name, response?.StatusCode);
        }

        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, HttpIntegrationRule rule, TriggerMatchType matchType, ExecutionContext executionContext, int currentUserID = -1)
        {
            // This empty result is returned unchanged when the rule is disabled, lacks settings or
            // a trigger, gets a null response, or changes nothing.
            var ret = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID, null);
            if (rule?.HttpSettings == null || !rule.Enabled || triggerObj == null) return ret;
            try
            {
                Log.Trace("Trigger source object {Obj} matches rule {Rule}.", triggerObj.TryGetObjIDString(), rule.Name);

                var requestObj = triggerObj;
                // With ValueFrom set to VaultSearch, the request goes to the saved-search object
                // rather than the host object.
                if (rule.HttpSettings.ValueFrom == ValueFromExt.VaultSearch && vaultSearch != null)
                    requestObj = vaultSearch;

                Log.Trace("Invoking Http {HttpMethod} request to URL {HttpRequestURL}.", rule.HttpSettings.Method, rule.HttpSettings.URL);

                // Placeholders and OAuth2 credentials are resolved against the request object,
                // which may differ from the object that receives the result.
                using (var response = HttpIntegrations.Invoke(_httpClient, GetCredentials(rule, requestObj),
                    rule.HttpSettings, requestObj.ObjVer, requestObj.Vault, LogFlags))
                {
                    if (response == null) return ret;
                    // The body is read in full, blocking the caller; missing content gives an
                    // empty array.
                    var result = response.Content?.ReadAsByteArrayAsync().GetAwaiter().GetResult() ?? new byte[0];

                    // The list holds one target, picked by SetPropertiesOn, which is separate from
                    // the ValueFrom used for the request; with VaultSearch and no search result it
                    // is filtered out and nothing is written.
                    var targets = new List<ObjVerEx> { rule.SetPropertiesOn == ValueFrom.VaultSearch ? vaultSearch : triggerObj }.Where(o => o != null);
                    foreach (var target in targets ?? new List<ObjVerEx>())
                    {
                        List<PropertyValue> propertyValues = new List<PropertyValue>();
                        foreach (var p in rule.ResultProperties ?? new global::Fenleno.ExtensionKit.Common.Config.Http.TargetProperty[0])
                        {
                            if (p is null) continue;
                            try
                            {
                                var pd = target.Vault.GetPropertyDef(p.Property);
                                // Both objects, the raw bytes and the status code go in; the
                                // converted value is appended to propertyValues, using the
                                // definition looked up in the target's vault.
                                HttpResponseProperties.SetPropertyBasedOnResponse(triggerObj, vaultSearch, result, rule, response.StatusCode, propertyValues, p, pd);
                            }
                            catch (Exception ex)
                            {
                                Log.Warn(ex, "Error setting property {Property} from HTTP response.", p.Property);
                                // With Continue, only this property is skipped; otherwise the
                                // error goes to the outer catch, where the rule-level behaviour
                                // decides again.
                                if (rule.PropertyErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue)
                                    throw;
                            }
                        }

                        var filesForUpdate = new List<ObjectFileForUpdate>();
                        var filesToAdd = new List<ObjectFileToAdd>();
                        foreach (var f in rule.ResultFiles ?? new global::Fenleno.ExtensionKit.Common.Config.Http.File[0])
                        {
                            if (f != null)
                                ResponseFiles.GetFileFromResponse(target, result, f, filesForUpdate, filesToAdd);
                        }

                        // All properties are written in one update after the loop, so a failure while
                        // building any value means none of them are written.
                        if (!filesForUpdate.Any() && !filesToAdd.Any()
                            && !target.ObjVer.WasAnyPropertyModifiedOrDeleted(target.Properties, propertyValues, null))
                            continue;
                        var modification = new UncommittedModification(null, null, null);
                        // The target is named by its ID string, and ConvertToSfd is passed with
                        // the files.
                        modification.ObjectsForUpdate?.Add(new ObjectForUpdate(target.TryGetObjIDString(), propertyValues, null, filesForUpdate, filesToAdd, null, rule.ConvertToSfd));
                        ret.Modifications?.Add(modification);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error in rule {Rule} triggered by {Obj}.", rule?.Name, triggerObj?.TryGetObjIDString());
                // With Continue, the method still returns ret with whatever modifications were
                // queued before the failure; otherwise the error is wrapped with its rule.
                if (rule.ErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue)
                    throw new HttpRuleException(rule, ex);
            }

            return ret;
        }

        /// <summary>
        /// The rollback request kept with the transaction: the resolved URL, headers and timeout plus the
        /// body resolved from the source object while it still existed.
        /// </summary>
        public class HttpRollbackData : HttpRollbackQuery
        {
            /// <summary>
            /// The body is resolved text, with empty elements removed when RemoveEmptyBodyElements
            /// is set.
            /// </summary>
            public string Body { get; set; }

            /// <summary>Object type and ID of the source object.</summary>
            public int Type { get; set; }

            /// <summary>
            /// Together with Type it rebuilds the ObjID that ExecuteRuleRollback uses to reload the
            /// source object.
            /// </summary>
            public int ID { get; set; }
        }
    }
}
