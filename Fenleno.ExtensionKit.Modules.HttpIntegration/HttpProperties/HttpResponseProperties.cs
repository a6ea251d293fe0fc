/*
 * Builds the property values an HTTP integration rule writes after a call, appending them to the
 * caller's propertiesToSet list. Each target property either takes a static configured value or a
 * value parsed from the response body. Either way, a value is added only when the status code
 * matches the property's HttpResponseHandling: success with Always or OnSuccess, failure with
 * Always or OnError. Parsing runs the configured transformation over the UTF-8 body and resolves
 * owner and parent lookups through SetRelatedProperty. It then hands everything to
 * Integrations.CreateTypedValue. On errors the rule's PropertyErrorHandlingBehaviour decides
 * between aborting with HttpRuleException and writing an empty value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Helpers;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using NLog;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpProperties
{
    public static class HttpResponseProperties
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static void SetPropertyBasedOnResponse(
            ObjVerEx source,
            ObjVerEx vaultSearch, 
            byte[] httpResult,
            HttpIntegrationRule rule, 
            HttpStatusCode statusCode, 
            List<PropertyValue> propertiesToSet,
            TargetProperty prop, 
            PropertyDef pd)
        {
            // SetFromResponse picks parsing of the body; otherwise the configured static value is
            // used and the body is ignored.
            if (prop.SetFromResponse)
                SetPropertiesFromResponse(source, httpResult, rule, statusCode, propertiesToSet, prop, pd);
            else
                SetStaticProperties(source, vaultSearch, rule, statusCode, propertiesToSet, prop);
        }

        /// <summary>
        /// Both blocks compute the same value; the status code decides which one can run, so at
        /// most one value is added per call. The value is built from the object picked by
        /// rule.SetPropertiesOn: source when it is ValueFrom.Source, otherwise vaultSearch.
        /// </summary>
        private static void SetStaticProperties(
            ObjVerEx source,
            ObjVerEx vaultSearch,
            HttpIntegrationRule? rule,
            HttpStatusCode statusCode,
            List<PropertyValue> propertiesToSet,
            TargetProperty prop)
        {
            // For example, a 200 with handling OnError adds nothing, while a 200 with Always or
            // OnSuccess adds the static value.
            if (statusCode.IsSuccessStatusCode() && (prop.HttpResponseHandling == HttpResponseHandling.Always || prop.HttpResponseHandling == HttpResponseHandling.OnSuccess))
            {
                var successValues = prop.StaticProperty?.ValueFrom.GetObjects(source, vaultSearch, prop.StaticProperty.ExcludeSourceFromVaultSearchResults, prop.StaticProperty.StaticVaultSearchFilters, prop.StaticProperty.DynamicSearchFilters, prop.StaticProperty.SpecifySearchSort);
                var successPropValue = prop.StaticProperty?.CreatePropertyValue(successValues, rule.SetPropertiesOn == ValueFrom.Source ? source : vaultSearch);
                propertiesToSet.Add(successPropValue);
            }

            if (!statusCode.IsSuccessStatusCode() && (prop.HttpResponseHandling == HttpResponseHandling.OnError || prop.HttpResponseHandling == HttpResponseHandling.Always))
            {
                var errorValues = prop.StaticProperty?.ValueFrom.GetObjects(source, vaultSearch, prop.StaticProperty.ExcludeSourceFromVaultSearchResults, prop.StaticProperty.StaticVaultSearchFilters, prop.StaticProperty.DynamicSearchFilters, prop.StaticProperty.SpecifySearchSort);
                var errorPropValue = prop.StaticProperty?.CreatePropertyValue(errorValues, rule.SetPropertiesOn == ValueFrom.Source ? source : vaultSearch);
                propertiesToSet.Add(errorPropValue);
            }
        }

        private static void SetPropertiesFromResponse(
            ObjVerEx source, 
            byte[] httpResult,
            HttpIntegrationRule rule, 
            HttpStatusCode statusCode, 
            List<PropertyValue> propertiesToSet,
            TargetProperty prop, 
            PropertyDef pd)
        {

            // The whole body is decoded once as UTF-8 and reused by both branches, so binary
            // bodies are treated as text here.
            var resultAsText = System.Text.Encoding.UTF8.GetString(httpResult);

            if (statusCode.IsSuccessStatusCode() && (prop.HttpResponseHandling == HttpResponseHandling.Always || prop.HttpResponseHandling == HttpResponseHandling.OnSuccess))
            {
                // An empty or whitespace-only body skips the transformation and yields an empty
                // value of the property's data type, which clears the property rather than leaving
                // it untouched.
                var typedValue = string.IsNullOrWhiteSpace(resultAsText)
                ? TypedValueCreate.CreateEmptyTypedValue(pd.DataType)
                : SetProperty(source, resultAsText, prop, pd, rule);

                propertiesToSet.Add(new PropertyValue() { PropertyDef = pd.ID, TypedValue = typedValue, Value = typedValue });
            }

            if (!statusCode.IsSuccessStatusCode() && (prop.HttpResponseHandling == HttpResponseHandling.Always || prop.HttpResponseHandling == HttpResponseHandling.OnError))
            {
                // On failure the error body goes through the same transformation as a success
                // body, so the mapping must tolerate the server's error format.
                var typedValue = string.IsNullOrWhiteSpace(resultAsText)
                ? TypedValueCreate.CreateEmptyTypedValue(pd.DataType)
                : SetProperty(source, resultAsText, prop, pd, rule);


                propertiesToSet.Add(new PropertyValue() { PropertyDef = pd.ID, TypedValue = typedValue, Value = typedValue });
            }
        }

        /// <summary>
        /// The null checks throw inside the try, so they follow the same error policy as any
        /// mapping failure. They become HttpRuleException under Stop, or a logged warning and an
        /// empty value (null when propDef itself is null) otherwise.
        /// </summary>
        private static TypedValue SetProperty(ObjVerEx source, string httpResult, TargetProperty prop, PropertyDef propDef, HttpIntegrationRule? rule)
        {
            TypedValue typedValueResult;

            try
            {
                if (propDef == null)
                    throw new ArgumentNullException("propDef", "Invalid property.");
                if (prop == null)
                    throw new ArgumentNullException("prop", "Invalid property mapping configuration.");

                var transformation = prop.GetHttpResponseTransformation(source);

                // A missing transformation leaves mappedResultList null rather than throwing here.
                var mappedResultList = transformation?.Transform(httpResult)?.ApplyResultCardinality(prop.ResultCardinality);

                if (prop.ResultCardinality == ResultCardinality.Array)
                {
                    // A text property cannot hold several items, so an array result is collapsed
                    // into a one-element list. That element holds the text from
                    // ApplyArrayToTextBehavior with the configured separator.
                    if (propDef.DataType.IsTextBased() == true)
                    {
                        mappedResultList = new List<string>() { mappedResultList.ApplyArrayToTextBehavior(prop.ArrayToTextBehavior, prop.ItemsSeparator) };
                    }
                }

                // Owner and parent are parsed from the same response using the rule's own mapping
                // for those properties. Either one falls back to -1 when it yields no lookup.
                var ownerPropertyValue = SetRelatedProperty(source, httpResult, rule, prop.OwnerProperty);
                var parentPropertyValue = SetRelatedProperty(source, httpResult, rule, prop.ParentProperty);
                var ownerProperty = ownerPropertyValue?.GetLookupId() ?? -1;
                var parentProperty = parentPropertyValue?.GetLookupId() ?? -1;

                // Optional type, class and property ids default to -1 when not configured.
                TypedValueObjectSettings typedValueObjectSettings = new TypedValueObjectSettings()
                {
                    ResultType = prop.ResultType,
                    ItemFormat = prop.ResultFormat,
                    VlResultType = prop.MapValueListLookupBy,
                    Items = mappedResultList,
                    Culture = prop.ResultCulture,
                    OlResultType = prop.MapObjectLookupBy,
                    ResultObjectType = prop.ResultObjectType ?? -1,
                    ResultObjClass = prop.ResultObjectClass ?? -1,
                    ResultObjProperty = prop.ResultObjectProperty ?? -1,
                    ItemsSeparator = prop.ItemsSeparator,
                    IsArrayOfItems = prop.ResultCardinality == ResultCardinality.Array,
                    ParentItem = parentProperty,
                    ThrowIfAnyItemNotFound = prop.ThrowIfAnyItemNotFound,
                    OwnerItem = ownerProperty,
                    CreateIfNotExist = prop.CreateIfNotExists,
                    SearchTimeout = prop.SearchTimeout
                };

                typedValueResult = Integrations.CreateTypedValue(source?.Vault, typedValueObjectSettings, propDef);
                Log.Trace("Created value for property {Prop} from http result.", prop.Property);
            }
            catch (Exception ex)
            {
                // Stop rethrows with the original exception as inner, ending the rule; any other
                // behaviour continues with an empty value.
                if (rule != null && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    throw new HttpRuleException(rule, new Exception($"Error setting property {prop?.Property}. Stopping rule execution because property error handling behaviour set to Stop.", ex));

                Log.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", prop?.Property);

                typedValueResult = propDef != null
                    ? TypedValueCreate.CreateEmptyTypedValue(propDef.DataType)
                    : null;
            }

            return typedValueResult;
        }

        /// <summary>
        /// Returns null when the related property is unset or has no ID. It also returns null when
        /// the rule has no result mapping targeting the same ID, when source is null, or when the
        /// property is not a lookup (ValueList below zero). Otherwise it recurses into SetProperty
        /// with that mapping, so the related property can in turn resolve its own owner and parent.
        /// </summary>
        private static TypedValue? SetRelatedProperty(ObjVerEx source, string httpResult, HttpIntegrationRule? rule, MFIdentifier property)
        {
            try
            {
                if (property == null || property.IsEmpty || !property.IsIDAvailable)
                    return null;

                var prop = rule?.ResultProperties?.FirstOrDefault(p => p?.Property?.IsIDAvailable == true && p.Property.ID == property.ID);
                if (prop == null)
                    return null;

                var propDef = source != null ? source.Vault.GetPropertyDef(property) : null;
                if (propDef == null)
                    return null;

                if (propDef.ValueList < 0)
                    return null;

                return SetProperty(source, httpResult, prop, propDef, rule);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error setting related property {Prop} from http result.", property);
                return null;
            }
        }
    }
}
