using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Domain;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Integrations.Http;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.HttpIntegration
{
    public class HttpIntegrationModule : RuleBasedModule<Config.Configuration, Config.HttpIntegrationPropertyRule>
    {
        private System.Net.Http.HttpClient _httpClient;

        public HttpIntegrationModule(ushort eventId, string name, string prettyName, string description,
            MFiles.VAF.IApplicationLicense license, Config.Configuration config)
            : base(eventId,
                  name, prettyName, description, license, config)
        {
            // Every HTTP call in this process is limited to TLS 1.2 from here on, because this
            // setting is process-wide and not only for this module.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // One client is shared by all rules and requests from this module, so connections can
            // be reused instead of opening a new client for each object.
            _httpClient = new HttpClient();
        }

        public override void ExecuteRuleOnDemand(Config.HttpIntegrationPropertyRule rule, Vault vault)
        {
            using (var timer = SerilogTimings.Operation.At(Serilog.Events.LogEventLevel.Information).Begin("Executing {Module} scheduled action", Name)
                .EnrichWith("ModuleName", Name))
            {
                if (rule is null || !rule.Enabled)
                {
                    timer.Cancel();
                    return;
                }

                //aggregate source objects, can be defined by rule object type filter, object property filter (active object property) and vault saved search
                var searchResults = TryGetMatchingObjects(rule, vault) ?? new List<(ObjVerEx source, ObjVerEx vaultSearch)>();
                if (!searchResults.Any())
                {
                    timer.Cancel();
                    return;
                }

                foreach ((var source, var vaultSearch) in searchResults)
                {
                    ExecuteMatchedRule(source, vaultSearch, rule);
                }

                timer.Complete();
            }
        }

        public override void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<Config.HttpIntegrationPropertyRule> rules, int currentUserID)
        {
            using (var timer = SerilogTimings.Operation.At(Serilog.Events.LogEventLevel.Information).Begin("Executing {Module} event handler action for object {Obj}", Name, obj?.UniqueObjectID())
                .EnrichWith("ModuleName", Name))
            {
                if (!Enabled)
                {
                    timer.Cancel();
                    return;
                }

                try
                {
                    rules ??= new List<Config.HttpIntegrationPropertyRule>();
                    foreach (var rule in rules)
                    {
                        ExecuteRule(obj, rule, Common.ExecutionContext.EventHandler, currentUserID: currentUserID);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error on source object {Obj}.", obj?.UniqueObjectID());
                }

                timer.Complete();
            }
        }

        public override void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<Config.HttpIntegrationPropertyRule> rules)
        {
            using (var timer = SerilogTimings.Operation.At(Serilog.Events.LogEventLevel.Information).Begin("Executing {Module} background action for object {Obj}", Name, objID?.UniqueObjectID())
                .EnrichWith("ModuleName", Name))
            {
                if (!Enabled)
                {
                    timer.Cancel();
                    return;
                }

                try
                {
                    // The rules run against the latest version of the object, not the version that
                    // was queued, so changes made after queuing are visible.
                    var triggic = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(objID));
                    rules ??= new Config.HttpIntegrationPropertyRule[0];
                    foreach (var rule in rules)
                    {
                        ExecuteRule(triggic, rule, Common.ExecutionContext.Background);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error in {Module} module on source object {Obj}.", Name, objID?.UniqueObjectID());
                }

                timer.Complete();
            }
        }

        public override void ExecuteRule(ObjVerEx trigger, Config.HttpIntegrationPropertyRule rule,
            Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            ObjVerEx vaultSearchResult = null;

            try
            {
                if (rule is null || !rule.Enabled) return; //no rule
                if (ObjectMatchesRule(rule, trigger, out var vaultResult))
                {
                    vaultSearchResult = vaultResult;
                }
                else return;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error checking rule {Rule} on source {Source}.", rule?.Name, trigger?.UniqueObjectID());
            }

            // If the match check threw, vaultSearchResult is still null here and the rule runs
            // anyway; a VaultSearch target would then fail later in ExecuteMatchedRule and be
            // logged there.
            if (executionContext != Common.ExecutionContext.Background)
            {
                ExecuteMatchedRule(trigger, vaultSearchResult, rule, currentUserID); //synchronous execute
                return;
            }

            //at this point execution method is background service
            ExecuteExtMethod("HttpIntegrationRule", 
                new HttpIntegrationModuleExtMethodInput(rule.Name, trigger, vaultSearchResult, currentUserID), trigger.ObjID, trigger.Vault);
        }

        public void ExecuteMatchedRule(ObjVerEx host, ObjVerEx vaultSearchResult, Config.HttpIntegrationPropertyRule rule, int userID = -1)
        {
            try
            {
                Log.Verbose("Trigger source object {Obj} matches rule {Rule}.", host?.UniqueObjectID(), rule?.Name);

                if (rule.HttpSettings is null)
                    return;

                var traget = host;
                // With ValueFrom set to VaultSearch, both the request and the property update go
                // to the saved-search object rather than the host object.
                if (!(rule is null) && !(rule.HttpSettings is null) && rule.HttpSettings.ValueFrom == Common.Config.ValueFrom.VaultSearch)
                    traget = vaultSearchResult;

                Log.Verbose("Invoking Http {HttpMethod} request to URL {HttpRequestURL}.", rule.HttpSettings.Method, rule.HttpSettings.URL);

                var result = HttpIntegrations.Invoke(_httpClient,
                    rule.HttpSettings, traget.ObjVer, traget.Vault);
                
                List<PropertyValue> propertyValues = new List<PropertyValue>();
                var resultProperties = rule.ResultProperties;
                if (resultProperties is null)
                    resultProperties = new Config.TargetProperty[0];
                foreach (var p in resultProperties)
                {
                    if (p is null) continue;
                    if (!(p.Property?.IsIDAvailable ?? false)) continue;

                    string httpResult = result;
                    // An empty or whitespace response skips the transformation and goes straight
                    // to typed-value conversion, so JSON or XML parsing never sees empty input.
                    if (!String.IsNullOrWhiteSpace(result))
                        //property set transformation by typed data source
                        httpResult = GetHttpResponseTransformation(p, traget).Transform(result);

                    var typedValue = HttpIntegrations.HttpResultToTypedValue(httpResult, p.ResultType,
                        p.ResultObjectType?.ID ?? -1, p.ResultObjectClass?.ID ?? -1, p.Property, host.Vault);

                    propertyValues.Add(new PropertyValue
                    {
                        PropertyDef = p.Property.ID, TypedValue = typedValue, Value = typedValue
                    });
                }

                // All properties are written in one update after the loop, so a failure while
                // building any value means none of them are written.
                UpdatePropertiesOnObjectIfChanged(rule, traget, propertyValues, userID);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error in rule {Rule} triggered by {Obj}.", rule?.Name, host?.UniqueObjectID());
            }
        }

        /// <summary>
        /// An unknown enum value gives null here, and the caller would then throw on Transform.
        /// </summary>
        static Transformations.IHttpResponseTransformation GetHttpResponseTransformation(Config.TargetProperty prop,
            ObjVerEx obj)
        {
            Transformations.IHttpResponseTransformation res = null;
            switch (prop.ResponseTransformation)
            {
                case Config.Transformation.None:
                    res =
                        new Fenleno.ExtensionKit.VAF.HttpIntegration.Transformations.PassThroughTransformation();
                    break;
                case Config.Transformation.JsonPath:
                    res =
                        new Fenleno.ExtensionKit.VAF.HttpIntegration.Transformations.JsonPathTransformation(
                            obj.ExpandPlaceholderText(prop.JsonPath, true, false));
                    break;
                case Config.Transformation.XPath:
                    res =
                        new Fenleno.ExtensionKit.VAF.HttpIntegration.Transformations.XPathTransformation(
                            obj.ExpandPlaceholderText(prop.XPath, true, false));
                    break;
            }

            return res;
        }
    }
}
