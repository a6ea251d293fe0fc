/*
 * Turns Document AI suggestions into M-Files property values and appends each result to a list the
 * caller owns, instead of writing to an object. For each mapping, SetPropertyBasedOnResponse
 * chooses between a configured static value and a value built from the model's suggestions. The
 * model path filters suggestions by property name, sorts them by confidence, cleans them by data
 * type, builds any owner and parent lookup first, and then hands everything to
 * Integrations.CreateTypedValue. SetClassBasedOnResponse handles the special __CLASS__ suggestion
 * separately. When building a value fails, the rule's two error-handling settings decide between
 * throwing a DocumentAiRuleException and logging and using an empty value.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.ExtensionKit.Modules.DocumentAi.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentAi
{
    public static class AiSuggestedProperties
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Entry point for one mapping: prop.SetFromModel selects the model-driven path. Otherwise
        /// the static path runs, and it ignores aiSuggestions, action and pd.
        /// </summary>
        public static void SetPropertyBasedOnResponse(Vault vault,
            ObjVerEx vaultSearch,
            DocumentAiRule rule,
            DocumentAiAction action,
            IEnumerable<AiSuggestion> aiSuggestions,
            List<PropertyValue> propertiesToSet,
            AiSuggestedProperty prop,
            PropertyDef pd,
            ObjVerEx source = null)
        {
            if (prop.SetFromModel)
                SetPropertiesFromResponse(vault, rule, aiSuggestions, action, propertiesToSet, prop, pd, source);
            else
                SetStaticProperties(vault, vaultSearch, rule, propertiesToSet, prop, source);
        }

        /// <summary>
        /// Adds a class property only when a __CLASS__ suggestion exists, meets the threshold and
        /// resolves to a class. Every other outcome returns with the list untouched.
        /// </summary>
        public static void SetClassBasedOnResponse(Vault vault,
            ObjVerEx vaultSearch,
            DocumentAiAction action,
            IEnumerable<AiSuggestion> aiSuggestions,
            List<PropertyValue> propertiesToSet,
            ObjVerEx source = null)
        {
            // Sorting before FirstOrDefault picks the highest-confidence __CLASS__ entry when the
            // model returns several. A null suggestion list also ends here as null.
            var suggestion = aiSuggestions?.OrderByDescending(t => t.Confidence)
                    .FirstOrDefault(t => t.SuggestionName.Equals("__CLASS__"));
            
            if(suggestion == null)
                return;

            // The comparison is strict: with a threshold of 0.7, a confidence of 0.7 passes and
            // 0.69 is rejected.
            if(suggestion.Confidence < action.ClassifierConfidenceThreshold)
            {
                Log.Info(
                    "AI suggestion for class property has confidence {Confidence} below the minimum threshold of {Threshold}. Not setting class.",
                    suggestion.Confidence,
                    action.ClassifierConfidenceThreshold);

                return;
            }

            // -1 is the helper's not-found result, which is checked here instead of catching an
            // exception.
            var classId = MFilesHelpers.TryGetObjectClassId(vault, suggestion.StringValue);
            if (classId == -1)
            {
                // The doubled braces leave a literal {Suggestion} in the interpolated string, so
                // NLog still binds it to the argument as a structured value.
                Log.Warn($"AI suggestion for class property is not a valid class ID: {{Suggestion}}", suggestion.StringValue);
                return;
            }
            
            // The class is written as a lookup on the built-in class property, holding the
            // resolved ID.
            var classProp = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
            classProp.TypedValue.SetValue(MFDataType.MFDatatypeLookup, classId);
            propertiesToSet.Add(classProp);
        }

        private static void SetStaticProperties(Vault vault,
            ObjVerEx vaultSearch,
            DocumentAiRule rule,
            List<PropertyValue> propertiesToSet,
            AiSuggestedProperty prop,
            ObjVerEx source = null)
        {
            // Collects the objects the static value is taken from, using the mapping's own search
            // filters, sort and multi-level references. The null-conditional call leaves sources
            // null when no static property is configured.
            var sources = prop.StaticProperty?.ValueFrom.GetObjects(source,
                vaultSearch,
                prop.StaticProperty.ExcludeSourceFromVaultSearchResults,
                prop.StaticProperty.StaticVaultSearchFilters,
                prop.StaticProperty.DynamicSearchFilters,
                prop.StaticProperty.SpecifySearchSort,
                prop.StaticProperty.MultiLevelReferences);
            var sourcePropertyValue = GetStaticPropertyValue(vault, vaultSearch, rule, prop, source, sources);
            propertiesToSet.Add(sourcePropertyValue);
        }

        /// <summary>
        /// With no source object, only a fixed value from configuration is built. With a source,
        /// the value is built from the collected objects, relative to either the source or the
        /// vault-search object, as rule.SetPropertiesOn selects.
        /// </summary>
        private static PropertyValue GetStaticPropertyValue(Vault vault, ObjVerEx vaultSearch,
            DocumentAiRule rule, AiSuggestedProperty prop, ObjVerEx source, IEnumerable<ObjVerEx> sources)
            => source == null
                ? prop.StaticProperty?.CreateStaticPropertyValue(vault)
                : prop.StaticProperty?.CreatePropertyValue(sources, rule.SetPropertiesOn == ValueFrom.Source ? source : vaultSearch);

        private static void SetPropertiesFromResponse(Vault vault,
            DocumentAiRule rule, IEnumerable<AiSuggestion> aiSuggestions, DocumentAiAction action,
            List<PropertyValue> propertiesToSet,
            AiSuggestedProperty prop,
            PropertyDef pd,
            ObjVerEx source = null)
        {
            // Only suggestions named exactly like the mapping's PropertyName count, best
            // confidence first, and only their string values are kept. For example, 'A' at 0.9 and
            // 'B' at 0.4 become ['A', 'B'].
            var aiSuggestionValues = aiSuggestions.Where(s => s.SuggestionName.Equals(prop.PropertyName))
                .OrderByDescending(s => s.Confidence)
                .Select(s => s.StringValue).ToList();

            // With no matching suggestion, nothing is added for this property.
            if (!aiSuggestionValues.Any())
                return;

            var typedValue = SetProperty(vault, rule, aiSuggestionValues, prop, pd, action, source);
            // TypedValue and Value are both set from the same built value.
            propertiesToSet.Add(new PropertyValue { PropertyDef = pd.ID, TypedValue = typedValue, Value = typedValue });
        }

        /// <summary>
        /// Builds the value for one property from its suggestion list. It can recurse through
        /// SetRelatedProperty, because an owner or parent property is built with this same method
        /// before the current one.
        /// </summary>
        private static TypedValue SetProperty(Vault vault, DocumentAiRule rule, List<string> aiSuggestions, AiSuggestedProperty prop, PropertyDef propDef, DocumentAiAction action, ObjVerEx source = null)
        {
            try
            {
                if (propDef == null)
                    throw new ArgumentNullException(nameof(propDef), "Invalid property.");
                if (prop == null)
                    throw new ArgumentNullException(nameof(prop), "Invalid property mapping configuration.");

                // Cleaning happens before the related properties are built, so they receive this
                // property's cleaned list, which SetProperty then cleans again for their own data
                // type.
                aiSuggestions = SanitizeSuggestions(aiSuggestions, propDef, prop);

                var ownerPropTypedValue = SetRelatedProperty(vault, rule, aiSuggestions, action, prop.OwnerProperty, source);
                var parentPropTypedValue = SetRelatedProperty(vault, rule, aiSuggestions, action, prop.ParentProperty, source);

                // -1 is passed as the owner or parent item when no related value was built.
                var ownerPropId = ownerPropTypedValue?.GetLookupId() ?? -1;
                var parentPropId = parentPropTypedValue?.GetLookupId() ?? -1;

                var typedValueSettings = new TypedValueObjectSettings
                {
                    Items = aiSuggestions,
                    ItemFormat = prop.ResultFormat,
                    Culture = prop.ResultCulture,
                    ResultType = prop.ResultType,
                    VlResultType = prop.MapValueListLookupBy,
                    OlResultType = prop.MapObjectLookupBy,
                    ResultObjectType = prop.ResultObjectType ?? -1,
                    ResultObjClass = prop.ResultObjectClass ?? -1,
                    ResultObjProperty = prop.ResultObjectProperty ?? -1,
                    TryToMapEmptyValue = prop.TryToMapEmptyValue,
                    CreateIfNotExist = prop.CreateIfNotExists,
                    SearchTimeout = prop.SearchTimeout,
                    ItemsSeparator = prop.ItemsSeparator,
                    OwnerItem = ownerPropId,
                    ParentItem = parentPropId,
                    ThrowIfAnyItemNotFound = prop.ThrowIfAnyItemNotFound
                };

                var typedValue = Integrations.CreateTypedValue(vault, typedValueSettings, propDef);

                Log.Debug("Created value for property {Prop} from Document AI model result.", prop.Property);

                return typedValue;
            }
            catch (Exception ex)
            {
                // Throws when the property-level setting is Stop and the rule-level setting is
                // Stop or Continue. Any other combination logs and carries on.
                if ((rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop
                     && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    || (rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Continue
                        && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop))
                    throw new DocumentAiRuleException(rule, $"Error setting property '{prop?.Property}' from Document AI model result. Stopping rule execution because error handling behaviour set to Stop.", ex);

                Log.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", prop?.Property);

                // When execution continues, the caller still receives an empty value of the
                // property's data type and adds it to the list. Only a missing property definition
                // yields null.
                return propDef != null ? TypedValueCreate.CreateEmptyTypedValue(propDef.DataType) : null;
            }
        }

        /// <summary>
        /// Normalizes raw model strings according to the target data type before conversion. Types
        /// that are not text, numeric or date pass through unchanged.
        /// </summary>
        private static List<string> SanitizeSuggestions(List<string> aiSuggestions, PropertyDef propDef, AiSuggestedProperty prop)
        {
            if (propDef.DataType.IsTextBased())
            {
                // Text properties get exactly one item: all suggestions merged using the
                // configured array-to-text behaviour and separator.
                return new List<string>
                {
                    aiSuggestions.ApplyArrayToTextBehavior(prop.ArrayToTextBehavior, prop.ItemsSeparator)
                };
            }

            if (propDef.DataType.IsNumeric())
            {
                // Example: '€1 234,50' loses the symbol and the space to give '1234,50', then the
                // lone comma becomes a period, giving '1234.50'. '1,234.50' keeps both separators
                // and passes on as it is. A null entry becomes an empty string.
                return aiSuggestions.Select(v =>
                {
                    // Keep only digits, the separators (. ,) and minus signs.
                    var cleaned = Regex.Replace(v ?? string.Empty, @"[^0-9,.\-]", "");

                    // A comma without any period is treated as the decimal separator.
                    if (cleaned.Contains(',') && !cleaned.Contains('.'))
                        cleaned = cleaned.Replace(",", ".");

                    return cleaned;
                }).ToList();
            }

            // Example: '~5/8/2023~' becomes '5/8/2023'. Letters are kept, so words next to the
            // date remain too.
            if (propDef.DataType.IsDateBased())
            {
                // Preserve date/time chars, including letters so month-name formats (e.g. “5 August 2023”) survive.
                return aiSuggestions.Select(v => Regex.Replace(v ?? string.Empty, @"[^0-9a-zA-Z\-:/ .,]", "").Trim()).ToList();
            }

            return aiSuggestions;
        }

        /// <summary>
        /// Builds an owner or parent property's value so its lookup ID can be passed to the current
        /// property. Returns null, meaning no related item, when the related property is unset, has
        /// no mapping in the action, has no source object to read from, or is not a lookup.
        /// </summary>
        private static TypedValue SetRelatedProperty(Vault vault, DocumentAiRule rule,
            List<string> aiSuggestions, DocumentAiAction action, MFIdentifier relatedProperty, ObjVerEx source = null)
        {
            try
            {
                if (relatedProperty == null || relatedProperty.IsEmpty || !relatedProperty.IsIDAvailable)
                    return null;

                // The related property is built only if the action also maps it, using the first
                // mapping with the same property ID. A null action also yields null here.
                var relatedPropMapping = action?.SetProperties.FirstOrDefault(p =>
                {
                    return p?.Property?.IsIDAvailable == true && p.Property.ID == relatedProperty.ID;
                });

                if (relatedPropMapping == null)
                    return null;

                // The definition is read through the source object's vault, so without a source no
                // related property is ever resolved.
                var relatedPropDef = source != null ? source.Vault.GetPropertyDef(relatedProperty) : null;

                if (relatedPropDef == null)
                    return null;

                // Only lookup properties can be used for owner/parent item properties
                if (relatedPropDef.ValueList < 0)
                    return null;

                // The related mapping may name its own owner or parent, which is resolved the same
                // way.
                return SetProperty(vault, rule, aiSuggestions, relatedPropMapping, relatedPropDef, action, source);
            }
            catch (Exception ex)
            {
                // The same combination of settings as in SetProperty decides between throwing and
                // logging. A DocumentAiRuleException thrown by the nested SetProperty is caught
                // here too and wrapped again.
                if ((rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop
                     && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    || (rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Continue
                        && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop))
                    throw new DocumentAiRuleException(rule, $"Error setting related property '{relatedProperty}' from Document AI model result. Stopping rule execution because error handling behaviour set to Stop.", ex);

                // Returning null means the current property is built with no owner or parent item.
                Log.Warn(ex, "Error setting related property {Prop} from Document AI model result.", (object)relatedProperty);

                return null;
            }
        }
    }
}
