/*
 * Turns XML file content into M-Files property values for extraction rules. SetPropertyValue
 * either builds a static value from configured sources or, for XML-sourced properties, decodes the
 * file bytes, evaluates the mapping's XPath, shapes the results by cardinality, optional
 * unescaping and array-to-text joining, and converts them to a TypedValue through
 * Integrations.CreateTypedValue. Owner and parent lookups are resolved first by recursively
 * extracting the related properties from the same XML. Results are appended to the caller's
 * propertiesToSet list, and ExtractSpecialFieldValue reuses the decoding and XPath steps to return
 * one raw string for status-field handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Xml;
using TargetProperty = Fenleno.ExtensionKit.Common.Config.Xml.TargetProperty;
using StatusFieldProperty = Fenleno.ExtensionKit.Common.Config.Xml.StatusFieldProperty;
using MFIdentifier = MFiles.VAF.Configuration.MFIdentifier;
using Fenleno.ExtensionKit.Common.HttpTransformations;
using MFilesAPI;

using MFiles.VAF.Common;

using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using System.Xml;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Helpers
{
    public static class XmlProperties
    {
        static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Either branch appends exactly one PropertyValue to propertiesToSet; fileBytesArray, rule
        /// and extract are used only on the XML branch, and vaultSearch only on the static branch.
        /// </summary>
        public static void SetPropertyValue (Vault vault, ObjVerEx? vaultSearch, byte[] fileBytesArray, FileBasedRule rule, DataExtractionConfig extract, List<PropertyValue> propertiesToSet, TargetProperty prop, PropertyDef pd, ObjVerEx? source = null)
        {
            if (prop.SetFromXml)
                SetPropertiesFromXml (vault, fileBytesArray, rule, extract, propertiesToSet, prop, pd, source);
            else
                SetStaticProperties (vault, vaultSearch, propertiesToSet, prop, source);
        }

        private static void SetStaticProperties (Vault vault, ObjVerEx? vaultSearch, List <PropertyValue> propertiesToSet, TargetProperty prop, ObjVerEx? source = null)
        {
            // Finds source objects from the static setting's search filters, sort and multi-level
            // references; if StaticProperty is null, the result is null.
            IEnumerable<ObjVerEx> sources = prop.StaticProperty?.ValueFrom.GetObjects (source, vaultSearch, prop.StaticProperty.ExcludeSourceFromVaultSearchResults,
                                                                                       prop.StaticProperty.StaticVaultSearchFilters, prop.StaticProperty.DynamicSearchFilters,  prop.StaticProperty.SpecifySearchSort, 
                                                                                       prop.StaticProperty.MultiLevelReferences, 60)!;

            PropertyValue pv = GetStaticPropertyValue (vault, prop, source, sources);

            propertiesToSet.Add (pv);
        }

        private static PropertyValue GetStaticPropertyValue (Vault vault, TargetProperty prop, ObjVerEx? source, IEnumerable<ObjVerEx> sources) 
        {
            PropertyValue? pv;

            // Without a source object the value comes from the static setting alone and sources is
            // ignored; with one, both the found sources and the source feed CreatePropertyValue.
            if (source == null)
                pv = prop.StaticProperty?.CreateStaticPropertyValue (vault);
            else
                pv = prop.StaticProperty?.CreatePropertyValue (sources, source);

            return pv!;
        }

        private static void SetPropertiesFromXml (Vault vault, byte[] fileBytesArray, FileBasedRule rule, DataExtractionConfig extract, List<PropertyValue> propertiesToSet, TargetProperty prop, 
                                                  PropertyDef pd, ObjVerEx? source = null)
        {
            // The file is decoded by its byte order mark, else as UTF-8, whatever encoding its XML declaration names.
            string strMetadata = DecodeXml (fileBytesArray);

            // Empty or whitespace-only file text gives an empty value of the property's data type
            // without running the XPath; e.g. a zero-length file produces an empty value.
            TypedValue tvValue = string.IsNullOrWhiteSpace (strMetadata) ? TypedValueCreate.CreateEmptyTypedValue (pd.DataType)
                                                                         : SetProperty (vault, strMetadata, prop, pd, rule, extract, source);

            // The same TypedValue is assigned to both TypedValue and Value.
            propertiesToSet.Add (new PropertyValueClass { PropertyDef = pd.ID, TypedValue = tvValue, Value = tvValue});
        }




        /// <summary>
        /// Receives the decoded XML text in fileBytesArray and returns a TypedValue for propDef; on
        /// failure it throws or returns an empty value, depending on the rule.
        /// </summary>
        private static TypedValue? SetProperty (Vault vault, string fileBytesArray, TargetProperty prop, PropertyDef? propDef, FileBasedRule? rule, DataExtractionConfig extract, ObjVerEx source = null) 
        {
            try
            {
                // These checks throw inside the try, so they also go through the error policy
                // below: under Stop they are wrapped and rethrown, otherwise the method returns an
                // empty value or null.
                if (propDef == null)
                    throw new ArgumentNullException ("propDef", "Invalid property.");

                if (prop == null)
                    throw new ArgumentNullException ("prop", "Invalid property mapping configuration.");

                // Create a HTTP transformation
                IEnumerable<string?> results = new XPathTransformation (source != null ? prop.XPath.ExpandTextSafe (source) : prop.XPath.ToRawText()).Transform (fileBytesArray);

                // Apply the result cardinality
                List<string?>? values = results?.ApplyResultCardinality (prop.ResultCardinality);

                // Unescaping runs on each value left after cardinality is applied and before any
                // array joining below.
                if (prop.UnescapeXml && values != null) 
                {
                    for (int i = 0; i < values.Count; i++)
                        values [i] = Unescape (values [i]);
                }

                // For text-based properties, an array becomes a one-item list holding a single
                // string built by ArrayToTextBehavior and ItemsSeparator; other data types keep
                // every item.
                if (prop.ResultCardinality == ResultCardinality.Array && propDef.DataType.IsTextBased ())
                    values = new List<string?> { ArrayToTextBehaviorExtensions.ApplyArrayToTextBehavior (values, prop.ArrayToTextBehavior, prop.ItemsSeparator) };

                // Resolve special reference properties
                int ownerItemID          = SetRelatedProperty (vault, fileBytesArray, rule, extract, prop.OwnerProperty, source)?.GetLookupId () ?? -1;
                
                // A related property that cannot be resolved gives -1 here, and that -1 is passed
                // on as OwnerItem or ParentItem.
                int parentItemID         = SetRelatedProperty (vault, fileBytesArray, rule, extract, prop.ParentProperty, source)?.GetLookupId () ?? -1;

                // A missing result object type, class or property falls back to -1; IsArrayOfItems
                // follows the Array cardinality.
                TypedValueObjectSettings typedSettings = new () 
                {
                    Items               = values,
                    ItemFormat          = prop.ResultFormat,
                    Culture             = prop.ResultCulture,
                    ResultType          = prop.ResultType,
                    VlResultType        = prop.MapValueListLookupBy,
                    OlResultType        = prop.MapObjectLookupBy,
                    ResultObjectType    = prop.ResultObjectType  ?? (-1),
                    ResultObjClass      = prop.ResultObjectClass ?? (-1),
                    ResultObjProperty   = prop.ResultObjectProperty ?? (-1),
                    TryToMapEmptyValue  = prop.TryToMapEmptyValue,
                    CreateIfNotExist    = prop.CreateIfNotExists,   // Allow creation of missing lookups if specified.
                    SearchTimeout       = prop.SearchTimeout,
                    ItemsSeparator      = prop.ItemsSeparator,
                    OwnerItem           = ownerItemID,
                    ParentItem          = parentItemID,
                    ThrowIfAnyItemNotFound = prop.ThrowIfAnyItemNotFound,
                    IsArrayOfItems      = prop.ResultCardinality == ResultCardinality.Array
                };

                TypedValue? tvValue = Integrations.CreateTypedValue (vault, typedSettings, propDef);

                Log.Debug ("Created value for property {Prop} from Xml file.", prop.Property);

                return tvValue;
            }
            catch (Exception ex)
            {
                // Only a rule set to Stop aborts, and a null rule always continues. The wrapper is
                // System.Xml.XmlException, not this module's XmlException type.
                if (rule != null && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    throw new System.Xml.XmlException ($"Error setting property {prop?.Property}. Stopping rule execution because property error handling behaviour set to Stop.", ex);

                Log.Warn (ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", prop?.Property);

                // On the continue path the method returns an empty value of the property's type,
                // or null when propDef itself was null.
                return propDef != null ? TypedValueCreate.CreateEmptyTypedValue (propDef.DataType) : null;
            }
        }

        /// <summary>
        /// Returns the extracted value of an owner or parent property, or null when it is not
        /// configured, not mapped in extract, not resolvable, or not a lookup.
        /// </summary>
        private static TypedValue? SetRelatedProperty (Vault vault, string fileBytesArray, FileBasedRule? rule, DataExtractionConfig extract, MFIdentifier relatedProperty, ObjVerEx source = null)
        {
            try
            {
                if (relatedProperty == null || relatedProperty.IsEmpty || !relatedProperty.IsIDAvailable)
                    return null;

                // The related property must also appear, matched by ID, among the extract config's
                // SetProperties mappings; that mapping's XPath and settings drive the extraction.
                TargetProperty? prop = extract?.SetPropertiesAndFiles?.SetProperties?.FirstOrDefault (p => p?.Property?.IsIDAvailable == true && p.Property.ID == relatedProperty.ID);

                if (prop == null)
                    return null;

                // The definition is read through source.Vault, so without a source object no
                // related value is produced.
                PropertyDef? pd = source != null ? source.Vault.GetPropertyDef (relatedProperty) : null;

                if (pd == null)
                    return null;

                // A property whose ValueList is negative is skipped, because the caller needs a
                // lookup ID from the result.
                if (pd.ValueList < 0)
                    return null;

                // Recursive: the related mapping can itself name owner or parent properties, and
                // those are resolved the same way.
                return SetProperty (vault, fileBytesArray, prop, pd, rule, extract, source);
            }
            catch (Exception ex)
            {
                // Any failure here is logged and swallowed, including an exception thrown under
                // Stop by SetProperty, so the caller falls back to -1.
                Log.Warn (ex, "Error setting related property {Prop} from Xml file.", relatedProperty);

                return null;
            }
        }


        /// <summary>
        /// For Status field enumeration we must provide separate functionality because we're not setting property value but
        /// the result will be used to determine the appropriate status.
        /// </summary>
        public static string? ExtractSpecialFieldValue (byte[] fileBytesArray, StatusFieldProperty prop, ObjVerEx source = null)
        {
            // Unlike SetProperty, no unescaping or error handling is applied: XPath failures reach
            // the caller, and only the first value after cardinality is returned, or null if there
            // is none.
            string strMetadata = DecodeXml (fileBytesArray);

            // Create a HTTP transformation
            IEnumerable<string?> results = new XPathTransformation (source != null ? prop.XPath.ExpandTextSafe (source) : prop.XPath.ToRawText()).Transform (strMetadata);

            // Apply the result cardinality
            List<string?>? values = results?.ApplyResultCardinality (prop.ResultCardinality);

            return values?.FirstOrDefault ();
        }


        /// <summary>
        /// Disposing the reader also disposes its MemoryStream; an empty array decodes to an empty
        /// string, which SetPropertiesFromXml turns into an empty value.
        /// </summary>
        internal static string DecodeXml (byte[] fileBytesArray)
        {
            using StreamReader reader = new StreamReader (new MemoryStream (fileBytesArray), Encoding.UTF8, true);
            return reader.ReadToEnd ();
        }

        private static string Unescape (string input)
        {
            // XmlDocument.InnerText automatically resolves xml entities (&quot; -> ", etc.), but we still may have scenarios,
            // where our xml value is doubly escaped. This can be useful when the value we're inserting would otherwise break
            // xml structure (containing special characters not specifically escaped by our source document), or when we need
            // to extract value as-is (e.g. HL7 document in order ingestion).

            input = input.Replace ("&amp;", "&");
            // &amp; is replaced first, so "&amp;lt;" turns into "<" in one pass; each level of
            // escaping is therefore not preserved separately.
            input = input.Replace ("&quot;", "\"");
            // Apostrophes and angle brackets are restored after &amp;; e.g. "&lt;b&gt;x&lt;/b&gt;"
            // becomes "<b>x</b>".
            input = input.Replace ("&apos;", "'");
            input = input.Replace ("&lt;", "<");
            input = input.Replace ("&gt;", ">");

            return input;
        }
    }
}
