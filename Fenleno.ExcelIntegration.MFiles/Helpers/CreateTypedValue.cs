/*
 * Turns lists of Excel cell strings into M-Files TypedValues for lookup properties.
 * ObjectBasedLookup and ValueListBasedLookup pick a strategy from the TypedValueObject's
 * configured result type: matching by ID (internal or external), by name, or, for object lookups
 * only, by the value of another property. The property-based path searches the vault once per
 * input value and collects the first hit's ID. It then reuses the ID path to build the final
 * value. The lookup paths return an empty TypedValue of the property's data type when there are no
 * values or the data type is not a lookup.
 */
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExcelIntegration.MFiles.Exceptions;
using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFilesAPI;
using MFiles.VAF.Core;
using MFiles.VAF.Common;
using Fenleno.ExcelIntegration.Core.Common;
using Fenleno.ExcelIntegration.Core;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics.Eventing.Reader;
using Fenleno.VAF.Helpers;

namespace Fenleno.ExcelIntegration.MFiles.Helpers
{
    public static class CreateTypedValue
    {
        /// <summary>
        /// Entry point for object-type lookups. It writes into
        /// typedValueObject.ResultObjectType.ID, so the caller's settings are changed: an ID of -1
        /// on a value-list-based property becomes the property's ValueList (for example, -1 with
        /// ValueList 101 becomes 101), and later calls see the new ID.
        /// </summary>
        public static TypedValue ObjectBasedLookup(Vault vault, TypedValueObject typedValueObject, PropertyDef propertyDef,
           List<string> values, string itemFormat, string culture, string separator)
        {
            // formatting the result object type id if the propertyDef is based on value list
            typedValueObject.ResultObjectType.ID = (typedValueObject.ResultObjectType.ID == -1) && propertyDef.BasedOnValueList
                ? propertyDef.ValueList
                : typedValueObject.ResultObjectType.ID;

            // Handling each property datatype lookup search results case by case
            switch (typedValueObject.OlResultType)
            {
                // Values are treated as internal IDs; ThrowIfAnyItemNotFound only affects the
                // multi-select branch of CreateLookupBasedValueByID.
                case ObjectLookupResultTypeExt.FindBasedIDLookup:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType, values,
                                       typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);
                // Same as the previous case, but values are matched as external IDs.
                case ObjectLookupResultTypeExt.FindBasedIDLookup_ExternalID:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType, values,
                                       typedValueObject.ResultObjectType.ID, true, typedValueObject.ThrowIfAnyItemNotFound);
                case ObjectLookupResultTypeExt.NameBasedAutomaticLookup:
                    // Name-based settings carry plain numeric IDs for type and class, and
                    // ThrowIfAnyItemNotFound is not passed on.
                    NameBasedLookupObjectSettings nameBasedLookupObjSettings = new NameBasedLookupObjectSettings();
                    nameBasedLookupObjSettings.DataType = propertyDef.DataType;
                    nameBasedLookupObjSettings.Values = values;
                    nameBasedLookupObjSettings.ResultObjectTypeID = typedValueObject.ResultObjectType.ID;
                    nameBasedLookupObjSettings.ResultObjClassID = typedValueObject.ResultObjClass.ID;
                    nameBasedLookupObjSettings.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    nameBasedLookupObjSettings.SearchTimeout = typedValueObject.SearchTimeout;
                    nameBasedLookupObjSettings.OwnerItem = typedValueObject.OwnerItem;
                    nameBasedLookupObjSettings.ParentItem = typedValueObject.ParentItem;
                    
                    return CreateLookupBasedValueByName(vault, nameBasedLookupObjSettings);

                case ObjectLookupResultTypeExt.PropertyBasedGuidedLookup:
                    // Property-based search exists only for object lookups; it keeps the full
                    // identifiers because the search builder filters on type, class and property.
                    PropertyBasedLookupObjectSettings propBasedLookupObjSettings = new PropertyBasedLookupObjectSettings();
                    propBasedLookupObjSettings.DataType = propertyDef.DataType;
                    propBasedLookupObjSettings.Values = values;
                    propBasedLookupObjSettings.ResultObjectType = typedValueObject.ResultObjectType;
                    propBasedLookupObjSettings.ResultObjClass = typedValueObject.ResultObjClass;
                    propBasedLookupObjSettings.ResultObjProperty = typedValueObject.ResultObjProperty;
                    propBasedLookupObjSettings.CreateIfNotExist = typedValueObject.CreateIfNotExist;
                    propBasedLookupObjSettings.SearchTimeout = typedValueObject.SearchTimeout;
                    propBasedLookupObjSettings.OwnerItem = typedValueObject.OwnerItem;
                    propBasedLookupObjSettings.ParentItem = typedValueObject.ParentItem;

                    return CreateLookupBasedValueByProperty(vault, propBasedLookupObjSettings, itemFormat, culture, separator, typedValueObject.ThrowIfAnyItemNotFound);

                // Any other result type yields an empty value rather than an error.
                default: return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
            }
        }

        /// <summary>
        /// Counterpart for value-list lookups, with the same rewrite of a -1 ResultObjectType.ID to
        /// the property's ValueList on the shared settings.
        /// </summary>
        public static TypedValue ValueListBasedLookup(Vault vault, TypedValueObject typedValueObject, PropertyDef propertyDef, IEnumerable<string> values)
        {
            // formatting the result object type id if the propertyDef is based on value list
            typedValueObject.ResultObjectType.ID = (typedValueObject.ResultObjectType.ID == -1) && propertyDef.BasedOnValueList
                ? propertyDef.ValueList
                : typedValueObject.ResultObjectType.ID;

            // Handling each property datatype lookup search results case by case
            switch (typedValueObject.VlResultType)
            {
                // Both display-ID kinds take the ID path with externalID false, while
                // FindBasedIDLookup below passes true.
                case ValueListLookupResultType.FindBasedDisplayIDAutomaticLookup:
                case ValueListLookupResultType.FindBasedDisplayIDLookup:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType, values,
                                       typedValueObject.ResultObjectType.ID, false, typedValueObject.ThrowIfAnyItemNotFound);
                case ValueListLookupResultType.FindBasedIDLookup:
                    return CreateLookupBasedValueByID(vault, propertyDef.DataType, values,
                                       typedValueObject.ResultObjectType.ID, true, typedValueObject.ThrowIfAnyItemNotFound);
                case ValueListLookupResultType.NameBasedAutomaticLookup:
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
                    
                // Unhandled result types give an empty value of the property's data type.
                default: return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
            }
            
        }

        #region Lookup Value based on Name
        /// <summary>
        /// Forwards to TypedValueCreate with the create flag, class, timeout, owner and parent IDs.
        /// A single lookup uses only the first value, and a multi-select passes all values.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByName(Vault vault, 
            NameBasedLookupObjectSettings nameBasedLookupObject)
        {
            var valueInEnumerable = nameBasedLookupObject.Values?.ToList();
            // The separate null check is needed: with Values null, valueInEnumerable?.Any() is
            // null, and null == false is false, so the second test alone would not catch it.
            if (nameBasedLookupObject.Values == null || valueInEnumerable?.Any() == false)
            {
                return TypedValueCreate.CreateEmptyTypedValue(nameBasedLookupObject.DataType);
            }
            switch (nameBasedLookupObject.DataType)
            {
                case MFDataType.MFDatatypeLookup:
                    return TypedValueCreate.CreateLookupTypedValueByName(vault, valueInEnumerable.FirstOrDefault(), nameBasedLookupObject.ResultObjectTypeID, nameBasedLookupObject.CreateIfNotExist, nameBasedLookupObject.ResultObjClassID, nameBasedLookupObject.SearchTimeout, nameBasedLookupObject.OwnerItem, nameBasedLookupObject.ParentItem);
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, valueInEnumerable, nameBasedLookupObject.ResultObjectTypeID, nameBasedLookupObject.CreateIfNotExist, nameBasedLookupObject.ResultObjClassID, nameBasedLookupObject.SearchTimeout, nameBasedLookupObject.OwnerItem, nameBasedLookupObject.ParentItem);
                default: return TypedValueCreate.CreateEmptyTypedValue(nameBasedLookupObject.DataType);
            }
        }

        #endregion

        #region Lookup Value based on Property
        /// <summary>
        /// Values are searched one at a time; a value that finds nothing is dropped before the ID
        /// lookup, unless throwIfNotExists is set, in which case it fails the lookup.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByProperty(Vault vault, PropertyBasedLookupObjectSettings propBasedLookupObj,
            string itemFormat, string culture, string separator, bool throwIfNotExists)
        {
            
            var valueInEnumerable = propBasedLookupObj.Values?.ToList();
            if (propBasedLookupObj.Values == null || valueInEnumerable?.Any() == false)
            {
                return TypedValueCreate.CreateEmptyTypedValue(propBasedLookupObj.DataType);
            }

            // The definition of the property being searched on decides how each raw string is
            // typed before the search.
            var resultObjectPropertyDef = vault?.PropertyDefOperations?.GetPropertyDef(propBasedLookupObj.ResultObjProperty.ID);

            List<ObjVerEx> ownerObjVerEx = new List<ObjVerEx>();
            foreach ( var value in valueInEnumerable)
            {
                // Values is replaced by a one-item list so CreateDataTypeValues builds a value for
                // just this string; after the loop the caller's settings object is left holding
                // only the last value.
                propBasedLookupObj.Values = new List<string>{ value };

                var propertyValue = CreateDataTypeValues(vault, propBasedLookupObj, resultObjectPropertyDef, itemFormat, culture, separator);

                // TryFindObjectsByProperty wraps any search failure in PropertyCreationException,
                // so one failing search stops the whole lookup.
                var foundObjects = vault.TryFindObjectsByProperty(propBasedLookupObj, propertyValue);

                // Only the first match per value is kept. For example, with values "A" and "B",
                // where A finds two objects and B finds none, one ID (A's first match) is
                // collected, unless throwing is enabled.
                if (foundObjects.Any()) ownerObjVerEx.Add(foundObjects.FirstOrDefault());
                else if (throwIfNotExists)
                    throw new PropertyCreationException(String.Format("No object found for value '{0}' by property {1}.", value, propBasedLookupObj.ResultObjProperty.ID), null);
            }

            // Internal IDs are turned back into strings so the ID path can resolve them; this is
            // why externalID is false below.
            List<string> ownerIds = new List<string>();
            foreach (var owner in ownerObjVerEx)
            {
                ownerIds.Add(owner.ID.ToString());
            }
            
            return CreateLookupBasedValueByID(vault, propBasedLookupObj.DataType, ownerIds, propBasedLookupObj.ResultObjectType.ID, false, throwIfNotExists);
        }
        
        #endregion
        
        #region Lookup Value based on ID
        /// <summary>
        /// Null or empty input gives an empty value. A single-select takes only the first string,
        /// throwIfNotExists is used only for multi-select, and non-lookup data types give an empty
        /// value.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByID(Vault vault, MFDataType dataType,
            IEnumerable<string> values, int resultObjectTypeID, bool externalID, bool throwIfNotExists = true)
        {
            var valueInEnumerable = values?.ToList();
            
            if (values == null || valueInEnumerable?.Any()== false)
            {
                return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
            
            switch (dataType)
            {
                case MFDataType.MFDatatypeLookup:
                    return TypedValueCreate.CreateLookupTypedValue(vault, valueInEnumerable.FirstOrDefault(), resultObjectTypeID, externalID);
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, throwIfNotExists,
                        valueInEnumerable, resultObjectTypeID, externalID);
                default: return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
            
        }
        #endregion

        #region Search objects based on specific property value
        /// <summary>
        /// Wraps every exception from the search, including PropertyNotFoundException, in
        /// PropertyCreationException, keeping the property ID in the message and the original as
        /// the inner exception.
        /// </summary>
        public static List<ObjVerEx> TryFindObjectsByProperty(this Vault vault, PropertyBasedLookupObjectSettings propertyBasedLookupObject, TypedValue data)
        {
            try
            {
                return FindObjectsByProperty(vault, propertyBasedLookupObject, data);
            }
            catch (Exception e)
            {
                throw new PropertyCreationException(String.Format("Error in searching objects by property {0}.", propertyBasedLookupObject.ResultObjProperty.ID), e);
            }
        }
        
        public static List<ObjVerEx> FindObjectsByProperty(this Vault vault, PropertyBasedLookupObjectSettings lookupObject,
            TypedValue data)
        {
            var property = vault?.PropertyDefOperations?.GetPropertyDef(lookupObject.ResultObjProperty.ID);
            // Fails early when the searched property cannot be read from the vault, before any
            // search is built.
            if (property == null)
            {
                throw new PropertyNotFoundException("Unrecognized property.");
            }
            // The conditions are combined: object type, class and the property's value must all
            // match.
            MFSearchBuilder mfsb = new MFSearchBuilder(vault);
            mfsb.ObjType(lookupObject.ResultObjectType);
            mfsb.Class(lookupObject.ResultObjClass);
            mfsb.Property(lookupObject.ResultObjProperty, data);

            // Returns the latest visible versions, limited by the settings' SearchTimeout.
            return mfsb.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, lookupObject.SearchTimeout);
        }
        
        // Create TypedValue based on PropertyDef DataType
        public static TypedValue CreateDataTypeValues(Vault vault, PropertyBasedLookupObjectSettings propBasedLookupObj, 
            PropertyDef property, string itemFormat, string culture, string separator)
        {
            // Types the raw strings by the searched property's own data type, not by the data type
            // of the target lookup.
            MFDataType datatype = property.DataType;

            // -1 marks a property not based on a value list; the lookup cases then fall back to
            // the result object type.
            int valueList = -1;
            if (property.BasedOnValueList)
            {
                valueList = property.ValueList;
            }

            switch (datatype)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // Text joins all values with the separator, so ["a","b"] with ";" gives "a;b";
                    // the other scalar types read only the first value.
                    return TypedValueCreate.CreateTextTypedValue(datatype, string.Join(separator, propBasedLookupObj.Values), true);

                case MFDataType.MFDatatypeBoolean:
                    return TypedValueCreate.CreateBooleanTypedValue(datatype, propBasedLookupObj.Values.FirstOrDefault());

                case MFDataType.MFDatatypeFloating:
                    return TypedValueCreate.CreateFloatingTypedValue(datatype, propBasedLookupObj.Values.FirstOrDefault(), culture);

                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(datatype, propBasedLookupObj.Values.FirstOrDefault(), culture);

                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(datatype, propBasedLookupObj.Values.FirstOrDefault(), culture);

                case MFDataType.MFDatatypeDate:
                    // Dates, times and timestamps parse the first value using the given culture
                    // and itemFormat.
                    return TypedValueCreate.CreateDateTypedValue(datatype, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);

                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(datatype, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);

                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(datatype, propBasedLookupObj.Values.FirstOrDefault(), culture, itemFormat);
     
                case MFDataType.MFDatatypeLookup:
                    // A lookup-typed search property is resolved by name, reusing the outer
                    // settings' create flag, class, timeout, owner and parent.
                    return TypedValueCreate.CreateLookupTypedValueByName(vault, propBasedLookupObj.Values.FirstOrDefault(),
                        valueList == -1 ? propBasedLookupObj.ResultObjectType.ID : valueList, propBasedLookupObj.CreateIfNotExist, propBasedLookupObj.ResultObjClass.ID, propBasedLookupObj.SearchTimeout, propBasedLookupObj.OwnerItem, propBasedLookupObj.ParentItem);

                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, propBasedLookupObj.Values,
                        valueList == -1 ? propBasedLookupObj.ResultObjectType.ID : valueList, propBasedLookupObj.CreateIfNotExist, propBasedLookupObj.ResultObjClass.ID, propBasedLookupObj.SearchTimeout, propBasedLookupObj.OwnerItem, propBasedLookupObj.ParentItem);

                default:
                    // Unsupported data types give an empty value, and the search then runs with
                    // that value.
                    return TypedValueCreate.CreateEmptyTypedValue(datatype);
            }
        }
        
        #endregion
    }
}
