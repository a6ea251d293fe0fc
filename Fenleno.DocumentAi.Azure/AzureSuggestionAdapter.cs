/*
 * Flattens an Azure DocumentField into AiSuggestion values, each carrying a value, a confidence
 * and a label path. ParseSuggestion branches on the field type. Scalar types become one suggestion
 * under the given label. Lists and dictionaries recurse into their children with extended labels.
 * Currency and address values go through helpers that put a combined default term first and then
 * add one suggestion for each populated part. A missing confidence is treated as 0 throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Azure.AI.DocumentIntelligence;
using NLog;

namespace Fenleno.DocumentAi.Azure
{
    // Document Field Type -> https://learn.microsoft.com/en-us/azure/ai-services/document-intelligence/concept-retrieve-return

    public class AzureSuggestionAdapter : ISuggestionAdapter<DocumentField>
    {
        protected static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public IAiModel AzureModel { get; set; }

        public AzureSuggestionAdapter(IAiModel azureModel)
        {
            AzureModel = azureModel ?? throw new ArgumentNullException(nameof(azureModel), "Azure model cannot be null.");
        }

        /// <summary>
        /// Only the currency and address branches read dictAsList, and true keeps just their
        /// default term. The list branch does not pass it on, so a currency or address item inside
        /// a list gets its full set of subfield suggestions.
        /// </summary>
        public IEnumerable<AiSuggestion> ParseSuggestion(DocumentField aiTermValue, string aiTermLabel, bool dictAsList = false)
        {
            // Each scalar branch below wraps the typed value in a single suggestion, and
            // Confidence ?? 0 maps a missing confidence to 0.
            if (aiTermValue.FieldType == DocumentFieldType.String)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueString, aiTermValue.Confidence ?? 0, aiTermLabel) 
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.Date)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueDate, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.Time)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueTime, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.PhoneNumber)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValuePhoneNumber, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.Double)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueDouble, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.Int64)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueInt64, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.SelectionMark)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueSelectionMark, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.CountryRegion)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueCountryRegion, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.Signature)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueSignature, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.List)
            {
                // Lists add the __LIST__ prefix to their label only once. "Items" becomes
                // "__LIST__Items", and a list nested inside it keeps that label instead of gaining
                // a second prefix. All elements share one label, so they differ only by order.
                var label = aiTermLabel.StartsWith("__LIST__") ? aiTermLabel : $"__LIST__{aiTermLabel}";
                return aiTermValue.ValueList.SelectMany(t => ParseSuggestion(t, label));
            }
            if (aiTermValue.FieldType == DocumentFieldType.Dictionary)
            {
                // Dictionaries are walked twice. This first pass gives each entry the parent label
                // with dictAsList set, so a currency or address entry adds only its default term
                // under the parent name. Scalar entries are added in full here.
                var aiSuggestions = new List<AiSuggestion>(aiTermValue.ValueDictionary.Values.SelectMany(t => ParseSuggestion(t, aiTermLabel,true)));
                // The second pass labels each entry by its key, so scalar entries appear under
                // both the parent label and the keyed label. For example, "Total" holding {Amount:
                // currency 10, symbol "$", code "USD"} gives "10$" under "Total" from the first
                // pass. It then gives "10$" under "Total.Amount", 10 under "Total.Amount.Amount",
                // and "$" and "USD" under their own sub-labels.
                var azureCustomKeys = aiTermValue.ValueDictionary.SelectMany(t => ParseSuggestion(t.Value, $"{aiTermLabel}.{t.Key}"));
                aiSuggestions.AddRange(azureCustomKeys);
                return aiSuggestions;
            }
            if (aiTermValue.FieldType == DocumentFieldType.Currency)
            {
                var currencyValue = aiTermValue.ValueCurrency;
                var confidence = aiTermValue.Confidence ?? 0;
                // The currency field's confidence is reused for every suggestion built from its
                // parts.
                return ParseCurrencySubfields(currencyValue, confidence, aiTermLabel, dictAsList);
            }
            if (aiTermValue.FieldType == DocumentFieldType.Address)
            {
                var addressValue = aiTermValue.ValueAddress;
                var confidence = aiTermValue.Confidence ?? 0;
                return ParseAddressSubfields(addressValue, confidence, aiTermLabel, dictAsList);
            }
            if (aiTermValue.FieldType == DocumentFieldType.Boolean)
            {
                return new List<AiSuggestion>
                {
                    AiSuggestion.Create(aiTermValue.ValueBoolean, aiTermValue.Confidence ?? 0, aiTermLabel)
                };
            }
            if (aiTermValue.FieldType == DocumentFieldType.SelectionGroup)
            {
                // A selection group yields one suggestion for each selected entry, all sharing the
                // field's confidence and label. An empty group yields none.
                return aiTermValue.ValueSelectionGroup.Select(selection => AiSuggestion.Create(selection, aiTermValue.Confidence ?? 0, aiTermLabel)).ToList();
            }

            // Not supported
            Logger.Warn("Unsupported Azure DocumentField type: {Type}", aiTermValue.GetType());
            // Types not matched above produce no suggestions rather than an error; only a warning
            // is logged.
            return Array.Empty<AiSuggestion>();
        }


        /// <summary>
        /// Returns an empty list for a null address. Otherwise suggestions keep a fixed order: the
        /// default term if it can be built, then the non-empty parts in the order checked below.
        /// Each part is labeled azureTerm plus the part name, such as "Billing.City".
        /// </summary>
        private List<AiSuggestion> ParseAddressSubfields(AddressValue addressValue, double confidence, string azureTerm, bool dictAsList)
        {
            var suggestions = new List<AiSuggestion>();
            if (addressValue == null)
            {
                return suggestions;
            }

            if (BuildDefaultAddressTerm(addressValue, confidence, azureTerm, out var defaultTerm))
            {
                // Important, the first suggestion should be the default term (one that user could change and will use the change for processing the document)
                suggestions.Add(defaultTerm);
            }

            // With dictAsList set, the parts are left out, so a dictionary's first pass
            // contributes only the combined term.
            if (dictAsList)
            {
                return suggestions;
            }

            // Null and empty parts are skipped, but whitespace-only strings are still added.
            if (!string.IsNullOrEmpty(addressValue.City))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.City, confidence, $"{azureTerm}.City"));
            }

            if (!string.IsNullOrEmpty(addressValue.CityDistrict))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.CityDistrict, confidence, $"{azureTerm}.CityDistrict"));
            }

            if (!string.IsNullOrEmpty(addressValue.CountryRegion))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.CountryRegion, confidence, $"{azureTerm}.CountryRegion"));
            }

            if (!string.IsNullOrEmpty(addressValue.House))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.House, confidence, $"{azureTerm}.House"));
            }

            if (!string.IsNullOrEmpty(addressValue.HouseNumber))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.HouseNumber, confidence, $"{azureTerm}.HouseNumber"));
            }

            if (!string.IsNullOrEmpty(addressValue.Level))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.Level, confidence, $"{azureTerm}.Level"));
            }

            if (!string.IsNullOrEmpty(addressValue.PoBox))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.PoBox, confidence, $"{azureTerm}.PoBox"));
            }

            if (!string.IsNullOrEmpty(addressValue.PostalCode))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.PostalCode, confidence, $"{azureTerm}.PostalCode"));
            }

            if (!string.IsNullOrEmpty(addressValue.Road))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.Road, confidence, $"{azureTerm}.Road"));
            }

            if (!string.IsNullOrEmpty(addressValue.State))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.State, confidence, $"{azureTerm}.State"));
            }

            if (!string.IsNullOrEmpty(addressValue.StateDistrict))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.StateDistrict, confidence, $"{azureTerm}.StateDistrict"));
            }

            if (!string.IsNullOrEmpty(addressValue.StreetAddress))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.StreetAddress, confidence, $"{azureTerm}.StreetAddress"));
            }

            if (!string.IsNullOrEmpty(addressValue.Suburb))
            {
                suggestions.Add(AiSuggestion.Create(addressValue.Suburb, confidence, $"{azureTerm}.Suburb"));
            }

            return suggestions;
        }

        /// <summary>
        /// Builds the default term only when both StreetAddress and City are non-empty. For
        /// example, "1 Main St" and "Springfield" give "1 Main St, Springfield" under the bare
        /// azureTerm. In any other case it returns false with a null suggestion, and no default is
        /// added.
        /// </summary>
        bool BuildDefaultAddressTerm(AddressValue addressValue, double confidence, string azureTerm, out AiSuggestion suggestion)
        {
            suggestion = null;
            if (addressValue == null) return false;
            if (string.IsNullOrEmpty(addressValue.StreetAddress) || string.IsNullOrEmpty(addressValue.City)) return false;

            var value = $"{addressValue.StreetAddress}, {addressValue.City}";
            suggestion = AiSuggestion.Create(value, confidence, azureTerm);
            return true;
        }

        /// <summary>
        /// Works like the address helper. A null value gives an empty list, and the default term
        /// comes first when it can be built. With dictAsList false, the parts follow.
        /// </summary>
        private List<AiSuggestion> ParseCurrencySubfields(CurrencyValue currencyValue, double confidence, string azureTerm, bool dictAsList)
        {
            var suggestions = new List<AiSuggestion>();
            if (currencyValue == null)
            {
                return suggestions;
            }


            if (BuildDefaultCurrencyValue(currencyValue, confidence, azureTerm, out var defaultTerm))
            {
                // Important, the first suggestion should be the default term (one that user could change and will use the change for processing the document)
                suggestions.Add(defaultTerm);
            }

            if (dictAsList)
            {
                return suggestions;
            }

            // Amount is always added, even when it is 0. The symbol and code are added only when
            // non-empty.
            suggestions.Add(AiSuggestion.Create(currencyValue.Amount, confidence, $"{azureTerm}.Amount"));

            if (!string.IsNullOrEmpty(currencyValue.CurrencySymbol))
            {
                suggestions.Add(AiSuggestion.Create(currencyValue.CurrencySymbol, confidence, $"{azureTerm}.CurrencySymbol"));
            }

            if (!string.IsNullOrEmpty(currencyValue.CurrencyCode))
            {
                suggestions.Add(AiSuggestion.Create(currencyValue.CurrencyCode, confidence, $"{azureTerm}.CurrencyCode"));
            }

            return suggestions;
        }

        /// <summary>
        /// Requires a non-empty CurrencyCode. The text is then Amount followed by CurrencySymbol,
        /// formatted with the current culture. So amount 12.5 and symbol "$" give "12.5$", or
        /// "12,5$" under a comma-decimal culture, and a null symbol leaves "12.5".
        /// </summary>
        bool BuildDefaultCurrencyValue(CurrencyValue currencyValue, double confidence, string azureTerm, out AiSuggestion suggestion)
        {
            suggestion = null;
            if (currencyValue == null) return false;
            if (string.IsNullOrEmpty(currencyValue.CurrencyCode)) return false;



            var value = $"{currencyValue.Amount}{currencyValue.CurrencySymbol}";
            suggestion = AiSuggestion.Create(value, confidence, azureTerm);
            return true;
        }
    }
}
