/*
 * Turns the content of an XML file into lists of vault objects to create and objects to update.
 * For each configured object rule, an XPath expression splits the decoded XML into fragments. The
 * expression is first expanded against the source object when one is given. Each fragment is read
 * for filter conditions and searched against the vault for an existing match. The rule's duplicate
 * behaviour then decides whether the fragment's properties and files become a creation entry, an
 * update entry or nothing. Filename and MIME type helpers read file metadata from a fragment,
 * either by XPath or from placeholder text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Http.Enums;
using Fenleno.ExtensionKit.Common.Config.Xml;
using TargetProperty = Fenleno.ExtensionKit.Common.Config.Xml.TargetProperty;
using StatusFieldProperty = Fenleno.ExtensionKit.Common.Config.Xml.StatusFieldProperty;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.HttpTransformations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.VaultModifications;
using static Fenleno.ExtensionKit.Common.Helpers.StringHelpers;
using Fenleno.VAF.Helpers.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.VAF.Logging;
using XmlFile = Fenleno.ExtensionKit.Common.Config.Xml.File;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Helpers
{
    /// <summary>
    /// Helpers for XML Processing, to get metadata and files for new objects. 
    /// </summary>
    public static class XmlProcessingHelpers
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Collect objects to create or update from the XML file content
        /// </summary>
        public static void CreateOrUpdateObjects(Vault vault, ObjVerEx vaultSearch, byte[] fileBytesArray, FileBasedRule rule, DataExtractionConfig extract, out List<ObjectForUpdate> updateObjects, out List<ObjectForCreation> createObjects, ObjVerEx source = null)
        {
            // Logs at Info level only when the rule is marked business critical, and at Debug
            // otherwise; the operation spans the whole method because of the using declaration.
            using var operation = new Operation(Log, $"Create new or update existing objects for rule {rule?.Name}", rule?.BusinessCritical == true ? LogLevel.Info : LogLevel.Debug, TraceActivity.ActivitySource, TraceActivity.InternalOperations);

            updateObjects = new List<ObjectForUpdate>();
            createObjects = new List<ObjectForCreation>();

            // The tuple holds the same list references as the out parameters, so entries that
            // HandleDuplicateObjectBehavior adds through Item1 (updates) and Item2 (creations)
            // land in the caller's lists.
            var objectsFromResponse = (updateObjects, createObjects);

            // Decoded once and reused as the XPath input for every object rule.
            var originalString = XmlProperties.DecodeXml(fileBytesArray);

            // A null extract config or a null SaveObjects collection yields no iterations, so both
            // out lists come back empty.
            foreach(var ruleNewObject in extract?.SaveObjects ?? Array.Empty<XmlNewObjectRule>())
            {
                // Apply the XPath transformation
                var strings = new XPathTransformation(source != null ? ruleNewObject.XPath.ExpandTextSafe(source) : ruleNewObject.XPath.ToRawText()).Transform(originalString)?.ApplyResultCardinality(ruleNewObject.ObjectCardinality) ?? new List<string>();
                // Each string is one XML fragment selected by the rule's XPath and trimmed to its
                // configured cardinality; a null transform result gives no fragments and so no
                // objects for that rule.
                foreach (var transformed in strings)
                {
                    // The fragment is re-encoded as UTF-8 bytes because the property, search and
                    // file helpers all read XML from a byte array.
                    var transformedBytes = transformed.ToBytes(Encoding.UTF8);
                    // Produces one search filter set for each duplicate search configured on the
                    // rule.
                    var properties = GetPropertiesForSearchFilterFromXml(vault, vaultSearch, transformedBytes, rule, extract, ruleNewObject, source);

                    ObjVerEx newObject = null;
                    using (new Operation(Log, $"Executing duplicate search for rule {rule?.Name}", rule?.BusinessCritical == true ? LogLevel.Info : LogLevel.Debug, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
                    {
                        // The timeout falls back to 60 when no value comes from the rule; a null
                        // result means no existing object matched.
                        newObject = ruleNewObject.GetTargetObjectBySearch(vault, source,rule?.SearchTimeout ?? 60, properties);
                    }

                    HandleDuplicateObjectBehavior(vault, source, vaultSearch, rule, extract, ruleNewObject, transformedBytes, objectsFromResponse, newObject);
                }
            }
        }

        /// <summary>
        /// Returns one tuple per TargetSearch entry: property conditions, external id and object
        /// id. For the ID and ExternalID fields, a later condition overrides an earlier one only
        /// when it yields a usable value, because the current value is passed in and returned on
        /// failure. An entry with no usable conditions still adds a tuple of an empty list and two
        /// nulls.
        /// </summary>
        private static List<(List<PropertyValue> properties, string externalId, int? id)> GetPropertiesForSearchFilterFromXml(Vault vault, ObjVerEx vaultSearch, byte[] transformedBytes, FileBasedRule rule, DataExtractionConfig extract, XmlNewObjectRule ruleNewObject, ObjVerEx source = null)
        {
            var result = new List<(List<PropertyValue> properties, string externalId, int? id)>();

            foreach (var search in ruleNewObject.TargetSearch ?? Array.Empty<XmlDuplicateSearch>())
            {
                var properties = new List<PropertyValue>();
                string extId = null;
                int? id = null;
                foreach (var prop in search.FilterConditions ?? Array.Empty<StatusFieldProperty>())
                {
                    // Null conditions in the list are skipped rather than failing the search.
                    if (prop is not null)
                    {
                        switch (prop.Field)
                        {     
                            case StatusFieldTypeExt.Property:
                                GetPropertyFieldCondition(vault, vaultSearch, rule, extract, properties, prop, transformedBytes, source);
                                break;
                            case StatusFieldTypeExt.ID:
                                id = GetIdFieldCondition(prop, transformedBytes, source, id);
                                break;
                            case StatusFieldTypeExt.ExternalID:
                                extId = GetExternalIdFieldCondition(prop, transformedBytes, source, extId);
                                break;
                            default:
                                // An unrecognised field type aborts the whole call, so no objects
                                // are collected for any rule.
                                throw new InvalidEnumArgumentException($"Invalid Field type: {prop.Field}");
                        }
                    }
                }
                result.Add((properties, extId, id));
            }

            return result;
        }

        private static void GetPropertyFieldCondition(Vault vault,
                                                      ObjVerEx vaultSearch,
                                                      FileBasedRule rule,
                                                      DataExtractionConfig extract,
                                                      List<PropertyValue> propertyValues,
                                                      StatusFieldProperty prop,
                                                      byte[] transformedXml,
                                                      ObjVerEx source)
        {
            // When the vault is null or the property definition cannot be resolved, the condition
            // is dropped without any error.
            var propDef = vault?.GetPropertyDef(prop.Property);
            if (propDef == null)
                return;

            XmlProperties.SetPropertyValue(vault, vaultSearch, transformedXml, rule, extract, propertyValues, prop, propDef, source);
        }

        private static int? GetIdFieldCondition(StatusFieldProperty prop,
                                               byte[] transformedXml,
                                               ObjVerEx source,
                                               int? currentID)
        {
            // A value of "42" yields 42. A non-numeric or missing value keeps the earlier id, so
            // the conditions "42" then "abc" still give 42.
            if (int.TryParse(XmlProperties.ExtractSpecialFieldValue(transformedXml, prop, source), out int objID))
                return objID;
            return currentID;
        }

        private static string GetExternalIdFieldCondition(StatusFieldProperty prop,
                                                          byte[] transformedXml,
                                                          ObjVerEx source,
                                                          string currentExternalID)
        {
            var extId = XmlProperties.ExtractSpecialFieldValue(transformedXml, prop, source);
            // Blank or whitespace-only values are ignored, and the earlier external id is kept.
            if (!string.IsNullOrWhiteSpace(extId))
                return extId;
            return currentExternalID;
        }

        private static void HandleDuplicateObjectBehavior(Vault vault, ObjVerEx source, ObjVerEx vaultSearch, FileBasedRule rule, DataExtractionConfig extract, XmlNewObjectRule newObjRule, byte[] transformedBytes, (List<ObjectForUpdate>, List<ObjectForCreation>) objectsFromResponse, ObjVerEx newObject)
        {
            // These empty lists are only defaults; every case that builds an entry replaces them
            // with the lists from GetPropertiesAndFiles.
            var filesForCreation = new List<ObjectFileToAdd>();
            var fileForUpdate = new List<ObjectFileForUpdate>();

            switch (newObjRule.DuplicateBehaviour)
            {
                // Skip creates an object only when the search found no match, and an existing
                // match is left untouched.
                case HttpDuplicateBehavior.Skip:
                    if (newObject != null)
                        break;
                    (var properties, fileForUpdate, filesForCreation) = GetPropertiesAndFiles(vault, vaultSearch, rule, extract, source, newObjRule, transformedBytes);
                    objectsFromResponse.Item2.Add(new ObjectForCreation(newObjRule.ObjectType.ID, properties, filesForCreation, newObjRule.SetPropertiesAndFiles.ConvertToSfd));
                    break;
                // Overwrite only updates an existing match; when nothing matched, the fragment
                // produces no entry.
                case HttpDuplicateBehavior.Overwrite:
                    if (newObject == null)
                        break;
                    (properties, fileForUpdate, filesForCreation) = GetPropertiesAndFiles(vault, vaultSearch, rule, extract, source, newObjRule, transformedBytes);
                    // The existing object is identified by its ObjID string. The typed null
                    // selects the constructor overload that takes an ICollection of PropertyValue.
                    objectsFromResponse.Item1.Add(new ObjectForUpdate(newObject.TryGetObjIDString(), properties, (ICollection<PropertyValue>)null, fileForUpdate, filesForCreation, null, newObjRule.SetPropertiesAndFiles.ConvertToSfd));
                    break;
                // CreateNew ignores the search result and always adds a creation entry, even when
                // a match exists.
                case HttpDuplicateBehavior.CreateNew:
                    (properties, fileForUpdate, filesForCreation) = GetPropertiesAndFiles(vault, vaultSearch, rule, extract, source, newObjRule, transformedBytes);
                    objectsFromResponse.Item2.Add(new ObjectForCreation(newObjRule.ObjectType.ID, properties, filesForCreation, newObjRule.SetPropertiesAndFiles.ConvertToSfd));
                    break;
                // Upsert extracts properties and files before branching, then creates the object
                // when there is no match and updates it otherwise.
                case HttpDuplicateBehavior.Upsert:
                    (properties, fileForUpdate, filesForCreation) = GetPropertiesAndFiles(vault, vaultSearch, rule, extract, source, newObjRule, transformedBytes);
                    if (newObject == null)
                        objectsFromResponse.Item2.Add(new ObjectForCreation(newObjRule.ObjectType.ID, properties, filesForCreation, newObjRule.SetPropertiesAndFiles.ConvertToSfd));
                    else
                        objectsFromResponse.Item1.Add(new ObjectForUpdate(newObject.TryGetObjIDString(), properties, (ICollection<PropertyValue>)null, fileForUpdate, filesForCreation, null, newObjRule.SetPropertiesAndFiles.ConvertToSfd));
                    break;
                default:
                    // Any unrecognised behaviour throws, which stops processing for the remaining
                    // fragments and rules.
                    throw new InvalidEnumArgumentException($"Invalid duplicate behaviour type: {newObjRule.DuplicateBehaviour}");
            }
        }

        /// <summary>
        /// Properties are built first, then each configured file is routed by Files.GetFileFromXml
        /// into either the update list or the add list. A null SaveFiles collection leaves both
        /// file lists empty.
        /// </summary>
        private static (List<PropertyValue> properties, List<ObjectFileForUpdate>, List<ObjectFileToAdd>) GetPropertiesAndFiles(Vault vault, ObjVerEx vaultSearch, FileBasedRule rule, DataExtractionConfig extract, ObjVerEx source, XmlNewObjectRule newObjRule, byte[] transformedBytes)
        {
            var properties = GetPropertiesToSet(vault, vaultSearch, rule, extract, source, newObjRule, transformedBytes);
            var fileForUpdate = new List<ObjectFileForUpdate>();
            var filesForCreation = new List<ObjectFileToAdd>();

            foreach (var file in newObjRule.SetPropertiesAndFiles?.SaveFiles ?? new List<XmlFile> { })
            {
                Files.GetFileFromXml(source, transformedBytes, file, fileForUpdate, filesForCreation);
            }
            return (properties, fileForUpdate, filesForCreation);
        }

        private static List<PropertyValue> GetPropertiesToSet(Vault vault, ObjVerEx vaultSearch, FileBasedRule rule, DataExtractionConfig extract, ObjVerEx source, XmlNewObjectRule newObjRule, byte[] transformedBytes)
        {
            // Materialised as a list so that the class property can be appended after the
            // XML-derived properties.
            var properties = GetPropertiesFromXml(vault, vaultSearch, transformedBytes, rule, extract, newObjRule, source).ToList();
            // The class property is always appended last. Its lookup value is the rule's
            // ObjectClass ID, or null when no class is configured.
            var propertyValue = new PropertyValueClass
            {
                PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass
            };

            propertyValue.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, newObjRule.ObjectClass?.ID);
            properties.Add(propertyValue);
            return properties;
        }

        private static IEnumerable<PropertyValue> GetPropertiesFromXml(Vault vault, ObjVerEx vaultSearch, byte[] transformedBytes, FileBasedRule rule, DataExtractionConfig extract, XmlNewObjectRule ruleNewObject, ObjVerEx source = null)
        {
            var properties = new List<PropertyValue>();

            // A null SetProperties array means only the class property will be set on the object.
            foreach (var prop in ruleNewObject.SetPropertiesAndFiles.SetProperties ?? new TargetProperty[] { })
            {
                // The property definition is looked up only for properties marked SetFromXml.
                // Other properties pass the check only when they carry a static property.
                var propDef = prop.SetFromXml ? vault?.GetPropertyDef(prop?.Property) : null;
                if (prop is not null && (propDef is not null || prop.StaticProperty?.Property is not null))
                {
                    XmlProperties.SetPropertyValue(vault, vaultSearch, transformedBytes, rule, extract, properties, prop, propDef, source);
                }
            }
            return properties;
        }

        /// <summary>
        /// The filename source is chosen by FilenameType. An XPath expression can return several
        /// names, one per match, while dynamic and static filenames expand placeholders against the
        /// source object and return a single name. An expression that is not configured yields an
        /// empty sequence and a log entry.
        /// </summary>
        public static IEnumerable<string> GetFilenameFromXml(XmlFile file, ObjVerEx source, string stringXml)
        {
            switch (file.FilenameType)
            {
                case XmlFilenameType.XPath:
                    // A null raw text means the XPath expression was not configured for this file.
                    if (file.FilenameXPath.ToRawText() == null)
                    {
                        Log.Debug($"Filename XPath expression not set for file from Xml file on object {{Obj}}", source);
                        return Enumerable.Empty<string>();
                    }
                    // Without a source object the raw expression is used as written, since there
                    // is nothing to expand placeholders against.
                    return new XPathTransformation(source != null ? file.FilenameXPath.ExpandTextSafe(source) : file.FilenameXPath.ToRawText()).Transform(stringXml);
                case XmlFilenameType.Dynamic:
                    if (file.Filename.ToRawText() == null)
                    {
                        Log.Trace($"Dynamic filename expression not set for file from Xml file on object {{Obj}}", source);
                        return Enumerable.Empty<string>();
                    }
                    // The dynamic case returns the same result as the static case and differs only
                    // by logging at Trace level when the expression is missing.
                    return new List<string> { file.Filename.ExpandTextSafe(source) };
                case XmlFilenameType.Static:
                    if (file.Filename.ToRawText() == null)
                    {
                        Log.Debug($"Static filename expression not set for file from Xml file on object {{Obj}}", source);
                        return Enumerable.Empty<string>();
                    }
                    return new List<string> { file.Filename.ExpandTextSafe(source) };
                default:
                    // Any other filename type falls back to expanding Filename directly, without
                    // the null check the named cases perform.
                    return new List<string> { file.Filename.ExpandTextSafe(source) };
            }
        }

        public static IEnumerable<string> GetMimeTypeFromXml(XmlFile file, ObjVerEx source, string stringXml)
        {
            // MIME types are extracted only when the file asks for its extension to be inferred;
            // otherwise the caller gets an empty sequence.
            if (!file.InferFileExtension)
                return Enumerable.Empty<string>();

            if (file.MimeTypeXPath.ToRawText() == null)
            {
                Log.Debug($"Mime type XPath expression not set for file from Xml file on object {{Obj}}", source);
                return Enumerable.Empty<string>();
            }
            // Returns one MIME type string per XPath match in the fragment, so several matches
            // give several values.
            return new XPathTransformation(source != null ? file.MimeTypeXPath.ExpandTextSafe(source) : file.MimeTypeXPath.ToRawText()).Transform(stringXml);
        }
    }
}
