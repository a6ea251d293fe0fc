/*
 * Turns configured lists of strings into M-Files TypedValue objects for a given property
 * definition, either as plain scalar values or as lookups resolved in the vault. The two entry
 * points, CreateTypedValue and CreateTypedValues, drop blank items, turn a result object type ID
 * of -1 into the property's value list, and then branch on the configured result type to the
 * simple-value, object-lookup or value-list-lookup builders. Lookups are resolved by name, by
 * internal or external ID, or by searching for objects whose chosen property matches the input;
 * the IDs of the found objects then go back through the ID builder. Both entry points write the
 * resolved object type ID back into the settings object they were given. Failures reach the caller
 * as PropertyValueCreationException carrying the property's ID and name.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using NameBasedLookupObjectSettings = Fenleno.ExcelIntegration.MFiles.Helpers.NameBasedLookupObjectSettings;
using PropertyBasedLookupObjectSettings = Fenleno.ExcelIntegration.MFiles.Helpers.PropertyBasedLookupObjectSettings;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
    /// <summary>
    /// Class for create a typed value based on the input configuration and the value properties
    /// </summary>
    public static class Integrations
    {
        /// <summary>
        /// Shared NLog logger for the class, used for the warning when a property search fails and
        /// for the info message when an ID lookup falls back to a name lookup.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates a typed value based on the configured conditions.
        /// </summary>
        /// <param name="vault">Source M-Files Vault reference.</param>
        /// <param name="typedValueObject">Configuration of which value to selected based on the typed value of fileproperties</param>
        /// <param name="propertyDef">Selected property definition.</param>
        /// <returns>Typed value based on the configured conditions.</returns>
        public static TypedValue CreateTypedValue(Vault vault, TypedValueObjectSettings typedValueObject, PropertyDef propertyDef)
        {
            try
            {
                if (propertyDef is null) throw new ArgumentNullException(nameof(propertyDef), "Invalid property.");

                // Null, empty and whitespace-only items are dropped, so Items of ["A", " ", null]
                // leave only "A". With nothing left the result is an empty value of the property's
                // own data type, and the vault is never touched.
                List<string> val = typedValueObject.Items?.Where(i => !string.IsNullOrWhiteSpace(i)).ToList() ?? new List<string>();
                if (!val.Any()) return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);

                // A result object type ID of -1 means not set. For a property based on a value
                // list it becomes that list's ID, so -1 with ValueList 101 becomes 101; otherwise
                // the configured ID is kept. The result is stored back on the settings object, so
                // the caller sees the change after the call.
                typedValueObject.ResultObjectType.ID = typedValueObject.ResultObjectType.ID == -1 && propertyDef.BasedOnValueList ?
                    propertyDef.ValueList : typedValueObject.ResultObjectType.ID;

                switch (typedValueObject.ResultType)
                {
                    // None is treated like SimpleValue: the strings are parsed straight into the
                    // property's data type without any vault lookup.
                    case MFilesPropertyType.None:
                    case MFilesPropertyType.SimpleValue:
                        return CreateSimpleValue(propertyDef.DataType, val, typedValueObject.ItemFormat, typedValueObject.Culture,
                            typedValueObject.ItemsSeparator);

                    case MFilesPropertyType.ObjectLookup:
                        // Item format, culture and separator matter only to the property-based
                        // lookup, where they shape the search value for the matched property.
                        return ObjectBasedLookup(vault, typedValueObject, propertyDef, val,
                            typedValueObject.ItemFormat, typedValueObject.Culture, typedValueObject.ItemsSeparator);

                    case MFilesPropertyType.ValueListLookup:
                        return ValueListBasedLookup(vault, typedValueObject, propertyDef, val);

                    // An unrecognised result type produces an empty value rather than an error.
                    default:
                        return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
                }
            }
            catch (Exception e)
            {
                // Exceptions raised in the body, including mapping exceptions from the builders,
                // reach the caller wrapped with the property's ID and name as context.
                throw new PropertyValueCreationException(propertyDef.ID, propertyDef.Name, e);
            }
        }

        #region mapping

        /// <summary>
        /// Chooses how an object lookup is resolved from OlResultType: by object title, by the
        /// value of another property on the target objects, or by internal or external object ID.
        /// The name and property cases copy the relevant settings into the helper settings types
        /// that the lookup builders take.
        /// </summary>
        private static TypedValue ObjectBasedLookup(Vault vault, TypedValueObjectSettings typedValueObject, PropertyDef propertyDef,
            List<string> values, string itemFormat, string culture, string separator)
        {
            // Applies the same -1 to value list rule as CreateTypedValue. Settings that arrive
            // from there already hold the resolved ID, so the rule gives the same result again.
            typedValueObject.ResultObjectType.ID = typedValueObject.ResultObjectType.ID == -1 && propertyDef.BasedOnValueList ?
                propertyDef.ValueList : typedValueObject.ResultObjectType.ID;
            switch (typedValueObject.OlResultType)
            {
                case ObjectLookupResultTypeExt.ObjectName:
                    NameBasedLookupObjectSettings nameBasedLookupObject = new NameBasedLookupObjectSettings
                    {
                        ResultObjectTypeID = typedValueObject.ResultObjectType.ID,
                        Values = values,
                        SearchTimeout = typedValueObject.SearchTimeout,
                        OwnerItem = typedValueObject.OwnerItem,
                        ParentItem = typedValueObject.ParentItem,
                        ResultObjClassID = typedValueObject.ResultObjClass.ID,
                        CreateIfNotExist = typedValueObject.CreateIfNotExist,
                        DataType = propertyDef.DataType
                    };
                    // For a Lookup data type only the first name is resolved; a MultiSelectLookup
                    // resolves all of them; any other data type gives an empty value.
                    return CreateLookupBasedValueByName(vault, nameBasedLookupObject);

                case ObjectLookupResultTypeExt.ObjectProperty:
                    // Unlike the name case, the whole result type and class objects are passed,
                    // because the search filters on them and the final ID step reads
                    // ResultObjectType.ID.
                    PropertyBasedLookupObjectSettings propBasedLookupObj = new PropertyBasedLookupObjectSettings
                    {
                        IsArrayOfItems = typedValueObject.IsArrayOfItems,
                        ResultObjClass = typedValueObject.ResultObjClass,
                        SearchTimeout = typedValueObject.SearchTimeout,
                        OwnerItem = typedValueObject.OwnerItem,
                        CreateIfNotExist = typedValueObject.CreateIfNotExist,
                        Values = values,
                        ResultObjProperty = typedValueObject.ResultObjProperty,
                        ResultObjectType = typedValueObject.ResultObjectType,
                        DataType = propertyDef.DataType,
                        ParentItem = typedValueObject.ParentItem
                    };

                    // Keresett elem megadott tulajdonság alapján
                    return CreateLookupBasedValueByProperty(vault, propBasedLookupObj, itemFormat, culture, separator, typedValueObject.ThrowIfAnyItemNotFound);

                case ObjectLookupResultTypeExt.ObjectID:
                    // Differs from the ExternalObjectID case below only in the externalID flag
                    // passed to the ID builder.
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType, values, typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);

                case ObjectLookupResultTypeExt.ExternalObjectID:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType, values, typedValueObject.ResultObjectType.ID, true, typedValueObject.ThrowIfAnyItemNotFound);

                default:
                    return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
            }
        }

        /// <summary>
        /// Value-list counterpart of ObjectBasedLookup, branching on VlResultType; this switch has
        /// no property-based search case.
        /// </summary>
        private static TypedValue ValueListBasedLookup(Vault vault, TypedValueObjectSettings typedValueObject, PropertyDef propertyDef, IEnumerable<string> values)
        {
            typedValueObject.ResultObjectType.ID = typedValueObject.ResultObjectType.ID == -1 && propertyDef.BasedOnValueList ?
                propertyDef.ValueList : typedValueObject.ResultObjectType.ID;
            switch (typedValueObject.VlResultType)
            {
                case ValueListLookupResultType.ValueListItemName:
                    NameBasedLookupObjectSettings nameBasedLookupObject = new NameBasedLookupObjectSettings
                    {
                        DataType = propertyDef.DataType,
                        ResultObjectTypeID = typedValueObject.ResultObjectType.ID,
                        SearchTimeout = typedValueObject.SearchTimeout,
                        OwnerItem = typedValueObject.OwnerItem,
                        ParentItem = typedValueObject.ParentItem,
                        ResultObjClassID = typedValueObject.ResultObjClass.ID,
                        CreateIfNotExist = typedValueObject.CreateIfNotExist,
                        Values = values
                    };
                    return CreateLookupBasedValueByName(vault, nameBasedLookupObject);

                case ValueListLookupResultType.ValueListItemID:
                    return CreateLookupBasedValueByID(
                        vault, propertyDef.DataType, values, typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);

                // GUID items take the same call as ValueListItemID, with the externalID flag
                // false.
                case ValueListLookupResultType.ValueListItemGUID:
                    return CreateLookupBasedValueByID(
                        vault, propertyDef.DataType, values, typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);

                case ValueListLookupResultType.ExternalValueListItemID:
                    return CreateLookupBasedValueByID(
                        vault, propertyDef.DataType, values, typedValueObject.ResultObjectType.ID, true, typedValueObject.ThrowIfAnyItemNotFound);

                default:
                    return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
            }
        }
        #endregion

        /// <summary>
        /// Create value by value name
        /// </summary>
        private static TypedValue CreateLookupBasedValueByName(Vault vault, NameBasedLookupObjectSettings nameBasedLookupObject)
        {
            // Values come straight from settings objects on some paths, so null is checked here as
            // well as empty; either one gives an empty value of the configured data type.
            List<string> values = nameBasedLookupObject.Values?.ToList();
            if (!values?.Any() ?? true) return TypedValueCreate.CreateEmptyTypedValue(nameBasedLookupObject.DataType);
            switch (nameBasedLookupObject.DataType)
            {
                // Scalar lookup
                case MFDataType.MFDatatypeLookup:
                    // Only the first name is used for a single lookup, and later names are
                    // ignored.
                    return TypedValueCreate.CreateLookupTypedValueByName(vault, values.FirstOrDefault(),
                        nameBasedLookupObject.ResultObjectTypeID, nameBasedLookupObject.CreateIfNotExist,
                        nameBasedLookupObject.ResultObjClassID, nameBasedLookupObject.SearchTimeout,
                        nameBasedLookupObject.OwnerItem, nameBasedLookupObject.ParentItem, null, false);
                // Multi lookup
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Every name in the list is resolved, using the same object type, class,
                    // owner, parent and creation settings as the single case.
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, values,
                        nameBasedLookupObject.ResultObjectTypeID, nameBasedLookupObject.CreateIfNotExist,
                        nameBasedLookupObject.ResultObjClassID, nameBasedLookupObject.SearchTimeout,
                        nameBasedLookupObject.OwnerItem, nameBasedLookupObject.ParentItem, null, false);
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(nameBasedLookupObject.DataType);
            }
        }
        /// <summary>
        /// Create value by property value
        /// </summary>
        private static TypedValue CreateLookupBasedValueByProperty(Vault vault,
            PropertyBasedLookupObjectSettings propBasedLookupObj,
            string itemFormat, string culture, string separator, bool throwIfNotExists)
        {
            TypedValue propertyTypedValue;
            List<ObjVerEx> findObjResults;

            // Works in two steps. Each input string is first turned into a value of the matched
            // property's type and searched for among the target objects. The IDs of the found
            // objects then go through CreateLookupBasedValueByID with the target property's data
            // type. Null or empty Values short-circuit to an empty value.
            List<string> values = propBasedLookupObj.Values?.ToList();
            if (!values?.Any() ?? true) return TypedValueCreate.CreateEmptyTypedValue(propBasedLookupObj.DataType);

            // The definition of the property to match on decides how CreateDataTypeValues parses
            // the input strings.
            PropertyDef resultObjectProp = vault?.PropertyDefOperations?.GetPropertyDef(propBasedLookupObj.ResultObjProperty.ID);
            List<ObjVerEx> objVerExs = new List<ObjVerEx>();

            // Per-item mode runs one search per input string. With values ["A", "B"] there are two
            // searches, and at most two object IDs come out, in input order.
            if (!propBasedLookupObj.IsArrayOfItems)
            {
                foreach (string oneValue in values)
                {
                    // CreateDataTypeValues reads its input from Values, so the settings get a
                    // one-item list before each call. After the loop, Values holds only the last
                    // item.
                    propBasedLookupObj.Values = new List<string>() { oneValue };
                    propertyTypedValue = CreateDataTypeValues(vault, propBasedLookupObj, resultObjectProp, itemFormat, culture, separator);

                    // With a null vault the result is null and the item counts as not found.
                    findObjResults = vault?.TryFindObjectsByProperty(propBasedLookupObj, propertyTypedValue);

                    // Only the first hit per value is kept. A value with no match is skipped,
                    // unless throwIfNotExists is set, in which case it fails the whole value.
                    if (findObjResults?.Any() ?? false)
                        objVerExs.Add(findObjResults.FirstOrDefault());
                    else if (throwIfNotExists)
                        throw new PropertyValueMappingException("Lookup item not found by property.");
                }
            }
            else
            {
                // Array mode builds a single search value from all strings. A text property gets
                // them joined with the separator, so ["A", "B"] with ";" searches for "A;B".
                // Scalar types use only the first string, and lookup types resolve every string by
                // name. Every object the search returns is kept, and throwIfNotExists is not
                // checked at this stage.
                propertyTypedValue = CreateDataTypeValues(vault, propBasedLookupObj, resultObjectProp, itemFormat, culture, separator);
                objVerExs = vault?.TryFindObjectsByProperty(propBasedLookupObj, propertyTypedValue);
            }

            List<string> lookupCondValues = new List<string>();

            // Only the internal object IDs are carried forward, as strings, which is why the call
            // below passes false for externalID.
            foreach (ObjVerEx oneItem in objVerExs)
                lookupCondValues.Add(oneItem.ID.ToString());

            // For a scalar Lookup property only the first found object ends up in the value.
            return CreateLookupBasedValueByID(vault, propBasedLookupObj.DataType, lookupCondValues, propBasedLookupObj.ResultObjectType.ID, false, throwIfNotExists);
        }
        /// <summary>
        /// Create value by ID
        /// </summary>
        private static TypedValue CreateLookupBasedValueByID(Vault vault, MFDataType dataType, IEnumerable<string> values,
            int resultObjectTypeID, bool externalID, bool throwIfNotExists = true)
        {
            // Common last step of the ID-based paths. Null or empty input gives an empty value; a
            // Lookup data type uses only the first string; a MultiSelectLookup uses all of them;
            // other data types give an empty value.
            List<string> lookupValues = values?.ToList();
            if (!lookupValues?.Any() ?? true) return TypedValueCreate.CreateEmptyTypedValue(dataType);

            switch (dataType)
            {
                // Scalar lookup
                case MFDataType.MFDatatypeLookup:
                    return TypedValueCreate.CreateLookupTypedValue(vault, lookupValues.FirstOrDefault(), resultObjectTypeID, externalID);
                // Multi lookup
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // throwIfNotExists is passed only to the multi-select builder; the scalar call
                    // above does not take it.
                    return TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, throwIfNotExists, lookupValues, resultObjectTypeID, externalID);
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }
        /// <summary>
        /// Tries to find object by property typedvalue if there is error handle it and logging it
        /// </summary>
        public static List<ObjVerEx> TryFindObjectsByProperty(this Vault vault, PropertyBasedLookupObjectSettings propertyBasedLookupObject, TypedValue data)
        {
            // Any exception from the search is logged as a warning with the matched property's ID.
            // It is then rethrown as PropertyValueMappingException, with the original kept as the
            // inner exception.
            try
            {
                return vault.FindObjectsByProperty(propertyBasedLookupObject, data);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error in searching objects by property {PropertyId}", propertyBasedLookupObject.ResultObjProperty.ID);
                throw new PropertyValueMappingException("Error in searching objects by property.", ex);
            }
        }
        /// <summary>
        /// Finds the objects by property and data.
        /// </summary>
        /// <param name="vault">The vault.</param>
        /// <param name="lookupObject">Lookup object definition.</param>
        /// <param name="data">The data.</param>
        /// <returns>
        /// Objects that match the selection criteria.
        /// </returns>
        /// <exception cref="PropertyValueMappingException">If the property is not recognized.</exception>
        public static List<ObjVerEx> FindObjectsByProperty(this Vault vault,
            PropertyBasedLookupObjectSettings lookupObject, TypedValue data)
        {
            // The property definition is fetched only to check that it exists; a null vault also
            // ends in the Unrecognized property exception.
            PropertyDef resultObjectProp = vault?.PropertyDefOperations?.GetPropertyDef(lookupObject.ResultObjProperty.ID);

            if (resultObjectProp == null)
                throw new PropertyValueMappingException("Unrecognized property.");

            // The search matches the configured object type, class and property value, returns the
            // latest visible version of each hit, and uses the configured search timeout.
            MFSearchBuilder builder = new MFSearchBuilder(vault);
            builder.ObjType(lookupObject.ResultObjectType);
            builder.Class(lookupObject.ResultObjClass);
            builder.Property(lookupObject.ResultObjProperty, data);
            return builder.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, lookupObject.SearchTimeout);
        }

        #region Data value builders

        /// <summary>
        /// Create values defined as "SimpleValue" result type
        /// </summary>
        private static TypedValue CreateSimpleValue(MFDataType dataType, IEnumerable<string> values, string itemFormat, string culture, string separator)
        {
            // Text types join every item with the separator, so ["a", "b"] with ", " gives "a, b".
            // The other supported types parse only the first item, using the culture and, for date
            // and time types, the item format; ["12", "34"] on an Integer property gives 12.
            // Unsupported data types, lookups included, give an empty value.
            List<string> val = values?.ToList();
            if (val == null || !val.Any()) return TypedValueCreate.CreateEmptyTypedValue(dataType);
            switch (dataType)
            {
                case MFDataType.MFDatatypeMultiLineText:
                case MFDataType.MFDatatypeText:
                    return TypedValueCreate.CreateTextTypedValue(dataType, string.Join(separator, val), true);
                case MFDataType.MFDatatypeBoolean:
                    return TypedValueCreate.CreateBooleanTypedValue(dataType, val.FirstOrDefault());
                case MFDataType.MFDatatypeFloating:
                    return TypedValueCreate.CreateFloatingTypedValue(dataType, val.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(dataType, val.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(dataType, val.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeDate:
                    return TypedValueCreate.CreateDateTypedValue(dataType, val.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(dataType, val.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(dataType, val.FirstOrDefault(), culture, itemFormat);
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }

        /// <summary>
        /// Create values defined as "SimpleValue" result type for lookups to find other objects
        /// </summary>
        public static TypedValue CreateDataTypeValues(Vault vault, PropertyBasedLookupObjectSettings propBasedLookupObj,
            PropertyDef property, string itemFormat, string culture, string separator)
        {
            // The data type comes from the property being matched, not the property being filled,
            // so the search value has the type that the search compares against.
            MFDataType realDataType = property.DataType;
            // A value of -1 marks a property that is not based on a value list. For lookup types
            // the name lookup then uses the configured result object type; a property based on
            // value list 7 resolves names in list 7 whatever that setting says.
            int valueListID = property.BasedOnValueList ? property.ValueList : -1;

            switch (realDataType)
            {
                case MFDataType.MFDatatypeMultiLineText:
                case MFDataType.MFDatatypeText:
                    // In per-item mode Values holds a single string, so the join returns it
                    // unchanged.
                    return TypedValueCreate.CreateTextTypedValue(realDataType, string.Join(separator, propBasedLookupObj.Values), true);
                case MFDataType.MFDatatypeBoolean:
                    return TypedValueCreate.CreateBooleanTypedValue(realDataType, propBasedLookupObj.Values.FirstOrDefault());
                case MFDataType.MFDatatypeFloating:
                    return TypedValueCreate.CreateFloatingTypedValue(realDataType, propBasedLookupObj.Values.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(realDataType, propBasedLookupObj.Values.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(realDataType, propBasedLookupObj.Values.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeDate:
                    return TypedValueCreate.CreateDateTypedValue(realDataType, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(realDataType, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(realDataType, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
                // Scalar lookup
                case MFDataType.MFDatatypeLookup:
                    // When the matched property is itself a lookup, its strings are first resolved
                    // by name to lookup values so the search can compare them.
                    return TypedValueCreate.CreateLookupTypedValueByName(vault, propBasedLookupObj.Values.FirstOrDefault(),
                        valueListID == -1 ? propBasedLookupObj.ResultObjectType.ID : valueListID, propBasedLookupObj.CreateIfNotExist,
                        propBasedLookupObj.ResultObjClass.ID, propBasedLookupObj.SearchTimeout,
                        propBasedLookupObj.OwnerItem, propBasedLookupObj.ParentItem, null, false);
                // Multi lookup
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, propBasedLookupObj.Values,
                        valueListID == -1 ? propBasedLookupObj.ResultObjectType.ID : valueListID, propBasedLookupObj.CreateIfNotExist,
                        propBasedLookupObj.ResultObjClass.ID, propBasedLookupObj.SearchTimeout,
                        propBasedLookupObj.OwnerItem, propBasedLookupObj.ParentItem, null, false);
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(realDataType);
            }
        }

        #endregion

        /// <summary>
        /// Creates a typed value based on the configured conditions.
        /// </summary>
        public static TypedValue CreateTypedValues(Vault vault, CreateTypedValueObjectSettings typedValueObject, PropertyDef propertyDef)
        {
            try
            {
                if (propertyDef is null) throw new ArgumentNullException(nameof(propertyDef), "Invalid property.");

                // Both lists are filtered in the same way. NameItems feed the name fallback used
                // when an ID lookup fails, so the value is empty only when both lists are blank.
                List<string> items = typedValueObject.Items?.Where(i => !string.IsNullOrWhiteSpace(i)).ToList() ?? new List<string>();
                List<string> nameItems = typedValueObject.NameItems?.Where(i => !string.IsNullOrWhiteSpace(i)).ToList() ?? new List<string>();

                if (!items.Any() && !nameItems.Any()) return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);

                // Same -1 to value list rule as in CreateTypedValue, stored back into
                // ResultObjectTypeID on the settings.
                typedValueObject.ResultObjectTypeID = typedValueObject.ResultObjectTypeID == -1 && propertyDef.BasedOnValueList ?
                    propertyDef.ValueList : typedValueObject.ResultObjectTypeID;

                switch (typedValueObject.PropertyType)
                {
                    case MFilesPropertyType.None:
                    case MFilesPropertyType.SimpleValue:
                        // Only the filtered Items go to simple values, so with only NameItems set
                        // the result is an empty value.
                        return CreateSimpleValue(propertyDef.DataType, items, typedValueObject.ItemFormat, typedValueObject.Culture,
                            typedValueObject.ItemsSeparator);

                    case MFilesPropertyType.ObjectLookup:
                        // The lookup builders read Items from the settings as stored, not the
                        // filtered list above.
                        return ObjectLookup(vault, typedValueObject, propertyDef.DataType);

                    case MFilesPropertyType.ValueListLookup:
                        return ValueListLookup(vault, typedValueObject, propertyDef.DataType);

                    default:
                        return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
                }
            }
            catch (Exception e)
            {
                throw new PropertyValueCreationException(propertyDef.ID, propertyDef.Name, e);
            }
        }

        /// <summary>
        /// Object lookup for CreateTypedValueObjectSettings. It resolves by name, or by internal or
        /// external ID, and the ID path can fall back to names in TryCreateLookupBasedValueByID.
        /// The helper settings object is filled only in the name case.
        /// </summary>
        private static TypedValue ObjectLookup(Vault vault, CreateTypedValueObjectSettings typedValueObject, MFDataType dataType)
        {
            NameBasedLookupObjectSettings nameBasedLookupObject = new NameBasedLookupObjectSettings();

            switch (typedValueObject.OlResultType)
            {
                // This switch has no property-based case, unlike the ObjectLookupResultTypeExt
                // switch used by CreateTypedValue.
                case ObjectLookupResultType.ObjectName:
                    nameBasedLookupObject.DataType = dataType;
                    nameBasedLookupObject.Values = typedValueObject.Items;
                    nameBasedLookupObject.ResultObjClassID = typedValueObject.ResultObjClassID;
                    nameBasedLookupObject.ResultObjectTypeID = typedValueObject.ResultObjectTypeID;
                    nameBasedLookupObject.OwnerItem = typedValueObject.OwnerItem;
                    nameBasedLookupObject.SearchTimeout = typedValueObject.SearchTimeout;
                    nameBasedLookupObject.ParentItem = typedValueObject.ParentItem;
                    nameBasedLookupObject.CreateIfNotExist = typedValueObject.CreateIfNotExist;

                    // Keresett elem megadott név alapján, ha nem találja akkor típusuktól függően létrehozza, vagy sem
                    return CreateLookupBasedValueByName(vault, nameBasedLookupObject);

                case ObjectLookupResultType.ObjectID:
                    return TryCreateLookupBasedValueByID(vault, typedValueObject, dataType, false);

                case ObjectLookupResultType.ExternalObjectID:
                    return TryCreateLookupBasedValueByID(vault, typedValueObject, dataType, true);

                default:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }

        /// <summary>
        /// Value-list version of ObjectLookup; GUID items share the internal-ID path with
        /// ValueListItemID.
        /// </summary>
        private static TypedValue ValueListLookup(Vault vault, CreateTypedValueObjectSettings typedValueObject, MFDataType dataType)
        {
            NameBasedLookupObjectSettings nameBasedLookupObject = new NameBasedLookupObjectSettings();

            switch (typedValueObject.VlResultType)
            {
                case ValueListLookupResultType.ValueListItemName:
                    nameBasedLookupObject.DataType = dataType;
                    nameBasedLookupObject.ResultObjectTypeID = typedValueObject.ResultObjectTypeID;
                    nameBasedLookupObject.ParentItem = typedValueObject.ParentItem;
                    nameBasedLookupObject.Values = typedValueObject.Items;
                    nameBasedLookupObject.SearchTimeout = typedValueObject.SearchTimeout;
                    nameBasedLookupObject.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    nameBasedLookupObject.OwnerItem = typedValueObject.OwnerItem;
                    nameBasedLookupObject.ResultObjClassID = typedValueObject.ResultObjClassID;

                    return CreateLookupBasedValueByName(vault, nameBasedLookupObject);

                case ValueListLookupResultType.ExternalValueListItemID:
                    return TryCreateLookupBasedValueByID(vault, typedValueObject, dataType, true);

                case ValueListLookupResultType.ValueListItemID:
                case ValueListLookupResultType.ValueListItemGUID:
                    return TryCreateLookupBasedValueByID(vault, typedValueObject, dataType, false);

                default:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }

        #region Data value builders

        /// <summary>
        /// Runs the ID lookup with throwIfNotExists set, so a missing multi-select item raises an
        /// error here instead of being dropped.
        /// </summary>
        private static TypedValue TryCreateLookupBasedValueByID(Vault vault, CreateTypedValueObjectSettings typedValueObject, MFDataType dataType, bool externalID)
        {
            TypedValue propertyTypedValue = new TypedValueClass();
            NameBasedLookupObjectSettings nameBasedLookupObject = new NameBasedLookupObjectSettings();
            try
            {
                propertyTypedValue = CreateLookupBasedValueByID(vault, dataType, typedValueObject.Items, typedValueObject.ResultObjectTypeID, externalID, true);
            }
            catch (Exception ex)
            {
                // Recovery happens only when creation is allowed and the error handling behaviour
                // is ApplicationErrorLogger. Any other combination rethrows as
                // PropertyValueMappingException with the data type and the original exception,
                // which CreateTypedValues wraps again.
                ErrorHandlingBehaviour errorHandlingBehaviour = typedValueObject.PropertyErrorHandlingBehaviour;

                if (typedValueObject.CreateIfNotExist && errorHandlingBehaviour == ErrorHandlingBehaviour.ApplicationErrorLogger)
                {
                    nameBasedLookupObject.DataType = dataType;
                    // The fallback resolves by NameItems, not Items, so names can be configured
                    // next to the IDs; missing names may then be created as the settings allow.
                    nameBasedLookupObject.Values = typedValueObject.NameItems;
                    nameBasedLookupObject.ParentItem = typedValueObject.ParentItem;
                    nameBasedLookupObject.ResultObjClassID = typedValueObject.ResultObjClassID;
                    nameBasedLookupObject.ResultObjectTypeID = typedValueObject.ResultObjectTypeID;
                    nameBasedLookupObject.OwnerItem = typedValueObject.OwnerItem;
                    nameBasedLookupObject.SearchTimeout = typedValueObject.SearchTimeout;
                    nameBasedLookupObject.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    propertyTypedValue = CreateLookupBasedValueByName(vault, nameBasedLookupObject);
                    _logger.Info("Lookup item couldn't be mapped to target vault and is created by name based on the mapping configuration.");
                }
                else
                {
                    throw new PropertyValueMappingException(dataType, ex);
                }
            }

            // Reached only with the ID result or the name fallback result; both paths replace the
            // initial empty TypedValueClass.
            return propertyTypedValue;
        }

        #endregion
    }
}
