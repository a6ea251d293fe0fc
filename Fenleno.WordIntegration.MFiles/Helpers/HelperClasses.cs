/*
 * Converts lists of extracted strings into M-Files typed values for a target property.
 * ObjectBasedLookup and ValueListBasedLookup read a TypedValueObject, put a value list ID in place
 * when no object type is set, and send the strings to a lookup by ID, by name or, for objects, by
 * matching another property. Each route first copies the fields it needs into one of the small
 * settings classes. The property route searches the vault once per input string, builds each
 * search value with CreateDataTypeValues, and then passes the IDs of the found objects to the ID
 * route. CreateSimpleValue handles non-lookup types without a vault, and null or empty input lists
 * give an empty typed value of the requested type in the lookup helpers and CreateSimpleValue.
 */
namespace Fenleno.WordIntegration.MFiles.Helpers
{
    using System;
    using global::MFiles.VAF.Common;
    using global::MFiles.VAF.Configuration;
    using MFilesAPI;
    using System.Linq;
    using Fenleno.VAF.Helpers.Extensions.TypedValue;
    using Fenleno.WordIntegration.Core.Common;
    using Fenleno.WordIntegration.MFiles.Exceptions;

    /// <summary>
    /// Settings for a name-based lookup. Object type and class are held as plain numeric IDs copied
    /// from the MFIdentifier settings, and nothing here says whether a missing item should throw.
    /// </summary>
    public class NameBasedLookupObjectSettings
    {
        public MFDataType DataType { get; set; }

        /// <summary>
        /// Read once per lookup; null or an empty sequence gives an empty typed value instead of a
        /// search.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> Values { get; set; }

        public int ResultObjectTypeID { get; set; }

        public int ResultObjClassID { get; set; }

        public bool CreateIfNotExist { get; set; }

        public int SearchTimeout { get; set; }

        public int OwnerItem { get; set; }

        public int ParentItem { get; set; }
    }

    /// <summary>
    /// Settings for a lookup that matches another property on the target objects. It keeps whole
    /// MFIdentifier objects because FindObjectsByProperty hands them straight to the search
    /// builder.
    /// </summary>
    public class PropertyBasedLookupObjectSettings
    {
        public MFDataType DataType { get; set; }

        /// <summary>
        /// CreateLookupBasedValueByProperty overwrites this with a one-item list on each pass, so
        /// after that call it no longer holds the original input.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> Values { get; set; }

        public MFIdentifier ResultObjectType { get; set; }

        public MFIdentifier ResultObjClass { get; set; }

        public MFIdentifier ResultObjProperty { get; set; }

        public bool CreateIfNotExist { get; set; }

        public int SearchTimeout { get; set; }

        public int OwnerItem { get; set; }

        public int ParentItem { get; set; }
    }

    /// <summary>
    /// Holds every conversion setting for one target property. ObjectBasedLookup and
    /// ValueListBasedLookup read their lookup fields from it and write back ResultObjectType.ID, so
    /// the object is changed by those calls.
    /// </summary>
    public class TypedValueObject
    {
        public System.Collections.Generic.IEnumerable<string> Items { get; set; }

        public bool IsArrayOfItems { get; set; } = false;

        public string ItemFormat { get; set; }

        public string Culture { get; set; }

        public WordValueType ResultType { get; set; }

        public ValueListLookupResultType VlResultType { get; set; }

        public ObjectLookupResultTypeExt OlResultType { get; set; }

        public MFIdentifier ResultObjectType { get; set; }

        public MFIdentifier ResultObjClass { get; set; }

        public MFIdentifier ResultObjProperty { get; set; }

        public bool CreateIfNotExist { get; set; }

        public int SearchTimeout { get; set; }

        public string ItemsSeparator { get; set; }

        public int OwnerItem { get; set; }

        public int ParentItem { get; set; }

        /// <summary>
        /// Passed on by the ID and by-property routes; the name-based route does not receive it.
        /// </summary>
        public bool ThrowIfAnyItemNotFound { get; set; } 
    }
    /// <summary>
    /// Turns extracted strings into typed values for a target property, either directly or by
    /// looking up referenced objects or value list items.
    /// </summary>
    public static class CreateTypedValue
    {
        /// <summary>
        /// Picks the object lookup route from OlResultType. The values list is not changed here,
        /// but ResultObjectType.ID may be. For example, an ID of -1 on a property based on value
        /// list 12 becomes 12, and every branch below uses 12.
        /// </summary>
        public static TypedValue ObjectBasedLookup(
            Vault vault,
            TypedValueObject typedValueObject,
            PropertyDef propertyDef,
            System.Collections.Generic.List<string> values,
            string itemFormat,
            string culture,
            string separator)
        {
            // An object type ID of -1 means none was configured; a property based on a value list
            // then supplies its own list, so the lookup has a target without extra settings.
            typedValueObject.ResultObjectType.ID = (typedValueObject.ResultObjectType.ID == -1 &&
                                                    propertyDef.BasedOnValueList)
                ? propertyDef.ValueList
                : typedValueObject.ResultObjectType.ID;

            // ID and ExternalID differ only in the external-ID flag; Title searches by name and
            // may create missing objects, while ByProperty matches a property on the target
            // objects.
            switch (typedValueObject.OlResultType)
            {
                case ObjectLookupResultTypeExt.ID:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType,
                        values, typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);

                case ObjectLookupResultTypeExt.ExternalID:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType,
                        values, typedValueObject.ResultObjectType.ID, true, typedValueObject.ThrowIfAnyItemNotFound);

                case ObjectLookupResultTypeExt.Title:

                    // Only the numeric IDs are taken from the MFIdentifier settings. The format,
                    // culture and separator arguments play no part in a name search.
                    NameBasedLookupObjectSettings nameBasedLookupObjectSettings = new NameBasedLookupObjectSettings();
                    nameBasedLookupObjectSettings.DataType = propertyDef.DataType;
                    nameBasedLookupObjectSettings.Values = values;
                    nameBasedLookupObjectSettings.ResultObjectTypeID = typedValueObject.ResultObjectType.ID;
                    nameBasedLookupObjectSettings.ResultObjClassID = typedValueObject.ResultObjClass.ID;
                    nameBasedLookupObjectSettings.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    nameBasedLookupObjectSettings.SearchTimeout = typedValueObject.SearchTimeout;
                    nameBasedLookupObjectSettings.OwnerItem = typedValueObject.OwnerItem;
                    nameBasedLookupObjectSettings.ParentItem = typedValueObject.ParentItem;

                    return CreateLookupBasedValueByName(vault, nameBasedLookupObjectSettings);

                //Lookup is based on a property
                case ObjectLookupResultTypeExt.ByProperty:

                    // The MFIdentifier objects themselves are copied, so the search later gets the
                    // object type as adjusted at the top of this method, including an ID replaced
                    // by the value list.
                    PropertyBasedLookupObjectSettings propertyBasedLookupObjectSetting = new PropertyBasedLookupObjectSettings();
                    propertyBasedLookupObjectSetting.DataType = propertyDef.DataType;
                    propertyBasedLookupObjectSetting.Values = values;
                    propertyBasedLookupObjectSetting.ResultObjectType = typedValueObject.ResultObjectType;
                    propertyBasedLookupObjectSetting.ResultObjClass = typedValueObject.ResultObjClass;
                    propertyBasedLookupObjectSetting.ResultObjProperty = typedValueObject.ResultObjProperty;
                    propertyBasedLookupObjectSetting.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    propertyBasedLookupObjectSetting.SearchTimeout = typedValueObject.SearchTimeout;
                    propertyBasedLookupObjectSetting.OwnerItem = typedValueObject.OwnerItem;
                    propertyBasedLookupObjectSetting.ParentItem = typedValueObject.ParentItem;

                    // Format, culture and separator shape the search value built for each input
                    // string, and the not-found flag decides whether a value without a match
                    // throws or is dropped.
                    return CreateLookupBasedValueByProperty(vault, propertyBasedLookupObjectSetting,
                                                            itemFormat, culture, separator, typedValueObject.ThrowIfAnyItemNotFound);

                // Unhandled result types yield an empty value of the property's type instead of
                // failing.
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
            }
        }

        /// <summary>
        /// Same ID fix-up as ObjectBasedLookup, but with value list result types and no by-property
        /// route. An item ID maps to the ID route with external IDs off, and an external item ID
        /// maps to it with external IDs on.
        /// </summary>
        public static TypedValue ValueListBasedLookup(
            Vault vault,
            TypedValueObject typedValueObject,
            PropertyDef propertyDef,
            System.Collections.Generic.IEnumerable<string> values)
        {
            // Writes the resolved ID back into the caller's settings object, so a later call sees
            // the value list ID instead of -1.
            typedValueObject.ResultObjectType.ID = (typedValueObject.ResultObjectType.ID == -1 &&
                                                    propertyDef.BasedOnValueList)
                ? propertyDef.ValueList
                : typedValueObject.ResultObjectType.ID;

            switch (typedValueObject.VlResultType)
            {
                case ValueListLookupResultType.ItemID:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType,
                        values, typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);

                case ValueListLookupResultType.ExternalItemID:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType,
                        values, typedValueObject.ResultObjectType.ID, true, typedValueObject.ThrowIfAnyItemNotFound);

                // Title and ItemName are treated alike: both resolve the strings as names in the
                // list chosen above.
                case ValueListLookupResultType.Title:
                case ValueListLookupResultType.ItemName:

                    // ResultObjClass.ID is copied even for value lists, so it must be readable
                    // whenever this branch runs.
                    NameBasedLookupObjectSettings nameBasedLookupObjectSettings = new NameBasedLookupObjectSettings();
                    nameBasedLookupObjectSettings.DataType = propertyDef.DataType;
                    nameBasedLookupObjectSettings.Values = values;
                    nameBasedLookupObjectSettings.ResultObjectTypeID = typedValueObject.ResultObjectType.ID;
                    nameBasedLookupObjectSettings.ResultObjClassID = typedValueObject.ResultObjClass.ID;
                    nameBasedLookupObjectSettings.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    nameBasedLookupObjectSettings.SearchTimeout = typedValueObject.SearchTimeout;
                    nameBasedLookupObjectSettings.OwnerItem = typedValueObject.OwnerItem;
                    nameBasedLookupObjectSettings.ParentItem = typedValueObject.ParentItem;

                    return CreateLookupBasedValueByName(vault, nameBasedLookupObjectSettings);

                default:
                    return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
            }
        }

        /// <summary>
        /// A single lookup uses only the first value; a multi-select lookup uses all of them. Any
        /// other data type gives an empty value.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByName(Vault vault,
            NameBasedLookupObjectSettings nameBasedLookupObject)
        {
            // Materialised once, so the emptiness check and the lookup calls below share one
            // enumeration of the input.
            System.Collections.Generic.List<string> temporaryValues = nameBasedLookupObject.Values?.ToList();

            // Null or empty input gives an empty typed value, never an exception.
            if (nameBasedLookupObject.Values == null || !temporaryValues.Any())
            {
                return TypedValueCreate.CreateEmptyTypedValue(nameBasedLookupObject.DataType);
            }

            switch (nameBasedLookupObject.DataType)
            {
                case MFDataType.MFDatatypeLookup:
                    // Extra strings are dropped without notice. For example, "Alpha" and "Beta"
                    // give a single lookup to Alpha only.
                    return TypedValueCreate.CreateLookupTypedValueByName(vault,
                        temporaryValues.FirstOrDefault(),
                        nameBasedLookupObject.ResultObjectTypeID, nameBasedLookupObject.CreateIfNotExist,
                        nameBasedLookupObject.ResultObjClassID, nameBasedLookupObject.SearchTimeout, nameBasedLookupObject.OwnerItem, nameBasedLookupObject.ParentItem);

                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Every string is handed on, and the creation flag, class, timeout, owner and
                    // parent settings go with it unchanged.
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault,
                        temporaryValues,
                        nameBasedLookupObject.ResultObjectTypeID, nameBasedLookupObject.CreateIfNotExist,
                        nameBasedLookupObject.ResultObjClassID, nameBasedLookupObject.SearchTimeout, nameBasedLookupObject.OwnerItem, nameBasedLookupObject.ParentItem);
            }

            return TypedValueCreate.CreateEmptyTypedValue(nameBasedLookupObject.DataType);
        }

        /// <summary>
        /// Each input string is searched for on its own, and each match is then turned into an
        /// object ID for an ID-based lookup.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByProperty(Vault vault,
            PropertyBasedLookupObjectSettings propBasedLookupObj,
            System.String itemFormat,
            System.String culture,
            System.String separator,
            bool throwIfNotExists)
        {
            System.Collections.Generic.List<string> temporaryValues = propBasedLookupObj.Values?.ToList();

            if (propBasedLookupObj.Values == null || !temporaryValues.Any())
            {
                return TypedValueCreate.CreateEmptyTypedValue(propBasedLookupObj.DataType);
            }

            // The matched property is fetched once before the loop. Its data type, not the target
            // property's, decides in CreateDataTypeValues how each search value is built.
            PropertyDef resultObjProperty = vault?.PropertyDefOperations?.GetPropertyDef(propBasedLookupObj.ResultObjProperty.ID);

            System.Collections.Generic.List<ObjVerEx> foundObjectList = new System.Collections.Generic.List<ObjVerEx>();

            // Worked case: "A", "B" and "C", where "B" matches nothing and throwing is off, give
            // two found objects. If their IDs are 101 and 205, a multi-select result holds both,
            // while a single lookup keeps only 101.
            foreach (string value in temporaryValues)
            {
                // The shared settings object is overwritten with one value per pass, because the
                // search value is built from its Values; after the loop it holds only the last
                // value.
                propBasedLookupObj.Values = new System.Collections.Generic.List<string> { value };


                // Built from the one-item Values set just above, so a text property searches for
                // this single string and not for the joined input.
                TypedValue tvSearch = CreateDataTypeValues(vault,
                    propBasedLookupObj,
                    resultObjProperty,
                    itemFormat,
                    culture,
                    separator);

                // Any search error comes back wrapped in PropertyCreationException, which stops
                // the whole loop at the first failing value.
                var resultObjs = vault.TryFindObjectsByProperty(propBasedLookupObj, tvSearch);
                // Only the first hit per value is kept. Values with no match raise an error when
                // every item must be found; otherwise they are dropped, so the result can hold
                // fewer items than the input.
                if (resultObjs.Any()) foundObjectList.Add(resultObjs.FirstOrDefault());
                else if (throwIfNotExists)
                    throw new PropertyCreationException(
                        $"No object found for value '{value}' by property {propBasedLookupObj.ResultObjProperty.ID}.", null);
            }

            // Object IDs are turned back into strings so they fit the string list that the ID
            // route takes for every other kind of input.
            System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();

            foreach (ObjVerEx obj in foundObjectList)
            {
                values.Add(obj.ID.ToString());
            }

            // External IDs are off here because the IDs come from the found objects themselves.
            return CreateLookupBasedValueByID(vault,
                                                      propBasedLookupObj.DataType,
                                                      values,
                                                      propBasedLookupObj.ResultObjectType.ID,
                                                      false,
                                                      throwIfNotExists);
        }

        /// <summary>
        /// Empty input gives an empty value of the given type. A single lookup takes the first
        /// string and never receives throwIfNotExists, while a multi-select passes on all strings
        /// and the flag. The flag defaults to true when a caller leaves it out.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByID(Vault vault, MFDataType dataType,
            System.Collections.Generic.IEnumerable<string> values, int resultObjectTypeID, bool externalID, bool throwIfNotExists = true)
        {
            // Copied to a list once so the check and the calls below use the same items.
            System.Collections.Generic.List<string> temporaryValues = values?.ToList();

            if (values == null || !temporaryValues.Any())
            {
                return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }

            switch (dataType)
            {
                case MFDataType.MFDatatypeLookup:
                    return TypedValueCreate.CreateLookupTypedValue(vault, temporaryValues.FirstOrDefault(),
                        resultObjectTypeID, externalID);

                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, throwIfNotExists, temporaryValues, resultObjectTypeID, externalID);
            }

            return TypedValueCreate.CreateEmptyTypedValue(dataType);
        }

        /// <summary>
        /// Wraps any search failure, including a missing property, in PropertyCreationException
        /// that names the property ID.
        /// </summary>
        public static System.Collections.Generic.List<ObjVerEx> TryFindObjectsByProperty(
            this Vault vault,
            PropertyBasedLookupObjectSettings propertyBasedLookupObject,
            TypedValue data)
        {
            try
            {
                return vault.FindObjectsByProperty(propertyBasedLookupObject, data);
            }
            catch (Exception ex)
            {
                throw new PropertyCreationException(
                    $"Error in searching objects by property {propertyBasedLookupObject.ResultObjProperty.ID}.", ex);
            }
        }

        public static System.Collections.Generic.List<ObjVerEx> FindObjectsByProperty(
            this Vault vault,
            PropertyBasedLookupObjectSettings lookupObject,
            TypedValue data)
        {
            // Fetched only to confirm that the property exists; the search conditions below use
            // the MFIdentifier, not this definition.
            PropertyDef property = vault?.PropertyDefOperations?.GetPropertyDef(lookupObject.ResultObjProperty.ID);
            if (property == null)
            {
                // When called through TryFindObjectsByProperty, this is caught there and rethrown
                // as PropertyCreationException with the property ID in the message.
                throw new PropertyNotFoundException("Unrecognized property.");
            }

            // Restricts results to the configured object type and class and to objects whose
            // matched property fits the given typed value.
            MFSearchBuilder search = new MFSearchBuilder(vault);
            search.ObjType(lookupObject.ResultObjectType);
            search.Class(lookupObject.ResultObjClass);
            search.Property(lookupObject.ResultObjProperty, data);

            // Latest visible versions only, with the configured timeout; the extra arguments are
            // passed unchanged to the search builder.
            return search.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, lookupObject.SearchTimeout);
        }

        /// <summary>
        /// Builds the value to search for from the type of the property being matched, not the
        /// target property. Scalar types read only the first value; text joins all values with the
        /// separator, so for instance "a" and "b" with ";" become "a;b".
        /// </summary>
        public static TypedValue CreateDataTypeValues(Vault vault,
            PropertyBasedLookupObjectSettings propBasedLookupObj,
            PropertyDef property,
            string itemFormat,
            string culture,
            string separator)
        {
            MFDataType dataType = property.DataType;
            // -1 marks that the property has no value list, which the lookup branches below use to
            // fall back to the configured object type.
            int valueListId = -1;

            // A value-list-based property searches its own list; otherwise the configured object
            // type is used.
            if (property.BasedOnValueList)
            {
                valueListId = property.ValueList;
            }

            switch (dataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // During a property lookup, Values holds one item at a time, so the join gives
                    // just that item.
                    return TypedValueCreate.CreateTextTypedValue(dataType,
                        string.Join(separator, propBasedLookupObj.Values), true);
                case MFDataType.MFDatatypeBoolean:
                    return TypedValueCreate.CreateBooleanTypedValue(dataType, propBasedLookupObj.Values.FirstOrDefault());
                case MFDataType.MFDatatypeFloating:
                    return TypedValueCreate.CreateFloatingTypedValue(dataType, propBasedLookupObj.Values.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(dataType, propBasedLookupObj.Values.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(dataType, propBasedLookupObj.Values.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeDate:
                    return TypedValueCreate.CreateDateTypedValue(dataType, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(dataType, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(dataType, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeLookup:
                    // A property based on value list 7 resolves the name in list 7 whatever
                    // ResultObjectType.ID says; otherwise ResultObjectType.ID selects where the
                    // name is looked up.
                    return TypedValueCreate.CreateLookupTypedValueByName(vault, propBasedLookupObj.Values.FirstOrDefault(),
                        valueListId == -1 ? propBasedLookupObj.ResultObjectType.ID : valueListId,
                        propBasedLookupObj.CreateIfNotExist, propBasedLookupObj.ResultObjClass.ID, propBasedLookupObj.SearchTimeout, propBasedLookupObj.OwnerItem, propBasedLookupObj.ParentItem);
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // All strings in Values are resolved together here, using the same list choice
                    // as the single lookup above.
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, propBasedLookupObj.Values,
                        valueListId == -1 ? propBasedLookupObj.ResultObjectType.ID : valueListId,
                        propBasedLookupObj.CreateIfNotExist, propBasedLookupObj.ResultObjClass.ID, propBasedLookupObj.SearchTimeout, propBasedLookupObj.OwnerItem, propBasedLookupObj.ParentItem);
                // Any data type not listed above gives an empty search value.
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }

        /// <summary>
        /// Covers only non-lookup types; lookups here give an empty value. Dates and numbers are
        /// parsed from the first value using the given culture and format.
        /// </summary>
        public static TypedValue CreateSimpleValue(MFDataType dataType,
            System.Collections.Generic.IEnumerable<string> values,
            string itemFormat,
            string culture,
            string separator)
        {
            // Null is tested on the copied list; either way, null or empty input gives an empty
            // value of the requested type.
            System.Collections.Generic.List<string> temporaryValues = values?.ToList();

            if (temporaryValues == null || !temporaryValues.Any())
            {
                return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }

            switch (dataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // The separator is placed only between items, so "a" and "b" joined with ", "
                    // give "a, b", and a single item is passed on unchanged.
                    return TypedValueCreate.CreateTextTypedValue(dataType,
                        string.Join(separator, temporaryValues), true);
                case MFDataType.MFDatatypeBoolean:
                    // From here on, only the first string is read for every scalar type. For
                    // example, "5" and "9" for an integer property give a value built from "5"
                    // alone, with the culture and format deciding how it is read.
                    return TypedValueCreate.CreateBooleanTypedValue(dataType, temporaryValues.FirstOrDefault());
                case MFDataType.MFDatatypeFloating:
                    return TypedValueCreate.CreateFloatingTypedValue(dataType, temporaryValues.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(dataType, temporaryValues.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(dataType, temporaryValues.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeDate:
                    return TypedValueCreate.CreateDateTypedValue(dataType, temporaryValues.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(dataType, temporaryValues.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(dataType, temporaryValues.FirstOrDefault(), culture, itemFormat);
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }
    }
}
