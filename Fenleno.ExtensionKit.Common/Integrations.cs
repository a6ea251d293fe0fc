/*
 * Turns a list of strings into an M-Files TypedValue for a given property definition.
 * CreateTypedValue drops blank items and falls back to the property's value list when no target
 * object type is given. It then picks, by result type, one of three private helpers: plain values,
 * lookups by ID or external ID, or lookups by name. Each helper hands the real conversion to
 * TypedValueCreate and returns an empty value of the property's data type when it has nothing to
 * convert. Any failure comes back wrapped in an exception that names the property's ID and name.
 */
namespace Fenleno.ExtensionKit.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MFiles.VAF;
    using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Config.Integrations;
    using Fenleno.VAF.Helpers.Extensions.TypedValue;

    /// <summary>
    /// Shared integration helpers.
    /// </summary>
    public static class Integrations
    {
        /// <summary>
        /// Creates a typed value for a property definition from string values.
        /// </summary>
        public static TypedValue CreateTypedValue(Vault vault, PropertyDef propertyDef, IEnumerable<string> items, string itemFormat, string culture, MFilesResultType resultType, int resultObjectTypeID, int resultObjClassID, bool createIfNotExist, int searchTimeout, string itemsSeparator, int ownerItem, int parentItem)
        {
            // The null check sits inside the try, so a missing property definition surfaces as the
            // inner exception of the wrapping Exception.
            try
            {
                if (propertyDef == null)
                    throw new ArgumentNullException(nameof(propertyDef), "Invalid property.");

                // A null list counts as empty, and blank or whitespace items are removed, so {"A",
                // " ", null} becomes {"A"}.
                List<string> splitItems = items?.Where(i => !string.IsNullOrWhiteSpace(i)).ToList() ?? new List<string>();
                // When only blank input is left, the result is an empty value of the property's
                // type and no vault lookup runs.
                if (!splitItems.Any())
                    return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);

                // A value of -1 means no target was given. For a property based on value list 101,
                // the lookups then search list 101. Otherwise -1 is passed on unchanged.
                if (resultObjectTypeID == -1 && propertyDef.BasedOnValueList)
                    resultObjectTypeID = propertyDef.ValueList;

                switch (resultType)
                {
                    // A result type of None is treated the same as SimpleValue.
                    case MFilesResultType.None:
                    case MFilesResultType.SimpleValue:
                        return CreateSimpleValue(propertyDef.DataType, splitItems, itemFormat, culture, itemsSeparator);
                    case MFilesResultType.ObjectID:
                    case MFilesResultType.ValueListItemID:
                        return CreateLookupBasedValueByID(vault, propertyDef.DataType, splitItems, resultObjectTypeID, false);
                    case MFilesResultType.ExternalObjectID:
                    case MFilesResultType.ExternalValueListItemID:
                        // These two cases differ from the ID cases above only in the externalID
                        // flag.
                        return CreateLookupBasedValueByID(vault, propertyDef.DataType, splitItems, resultObjectTypeID, true);
                    case MFilesResultType.ObjectName:
                    case MFilesResultType.ValueListItemName:
                        return CreateLookupBasedValueByName(vault, propertyDef.DataType, splitItems, resultObjectTypeID, resultObjClassID, createIfNotExist, searchTimeout, ownerItem, parentItem);
                    default:
                        // Unrecognised result types yield an empty value instead of an error.
                        return TypedValueCreate.CreateEmptyTypedValue(propertyDef.DataType);
                }
            }
            catch (Exception ex)
            {
                // The null-conditional access is needed because this catch also handles the
                // exception thrown when propertyDef is null.
                throw new Exception($"Error creating value for property {propertyDef?.ID} ({propertyDef?.Name}).", ex);
            }
        }

        #region Private Methods
        /// <summary>
        /// Resolves items by name. The class, create flag, search timeout, owner and parent are
        /// passed through unchanged.
        /// </summary>
        private static TypedValue CreateLookupBasedValueByName(Vault vault, MFDataType dataType, IEnumerable<string> values, int resultObjectTypeID, int resultObjClassID, bool createIfNotExist, int searchTimeout, int ownerItem, int parentItem)
        {
            var itemValues = values?.ToList();
            if (!(itemValues?.Any() ?? false))
                return TypedValueCreate.CreateEmptyTypedValue(dataType);

            if (dataType == MFDataType.MFDatatypeLookup)
                return TypedValueCreate.CreateLookupTypedValueByName(vault, itemValues.FirstOrDefault(), resultObjectTypeID, createIfNotExist, resultObjClassID, searchTimeout, ownerItem, parentItem);
            else if (dataType == MFDataType.MFDatatypeMultiSelectLookup)
                return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, itemValues, resultObjectTypeID, createIfNotExist, resultObjClassID, searchTimeout, ownerItem, parentItem);

            // A lookup result type on a property that is not a lookup yields an empty value.
            return TypedValueCreate.CreateEmptyTypedValue(dataType);
        }

        private static TypedValue CreateLookupBasedValueByID(Vault vault, MFDataType dataType, IEnumerable<string> values, int resultObjectTypeID, bool externalID)
        {
            var itemValues = values?.ToList();
            if (!(itemValues?.Any() ?? false))
                return TypedValueCreate.CreateEmptyTypedValue(dataType);

            if (dataType == MFDataType.MFDatatypeLookup)
                return TypedValueCreate.CreateLookupTypedValue(vault, itemValues.FirstOrDefault(), resultObjectTypeID, externalID);
            else if (dataType == MFDataType.MFDatatypeMultiSelectLookup)
                return TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, itemValues, resultObjectTypeID, externalID);

            return TypedValueCreate.CreateEmptyTypedValue(dataType);
        }

        private static TypedValue CreateSimpleValue(MFDataType dataType, IEnumerable<string> values, string itemFormat, string culture, string separator)
        {
            var itemValues = values?.ToList();
            if (!(itemValues?.Any() ?? false))
                return TypedValueCreate.CreateEmptyTypedValue(dataType);

            switch (dataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // Text joins every item with the separator, so {"a", "b"} with ", " gives "a,
                    // b". A null separator joins with nothing and gives "ab".
                    return TypedValueCreate.CreateTextTypedValue(dataType, string.Join(separator, itemValues), true);
                case MFDataType.MFDatatypeBoolean:
                    // Every non-text type below reads only the first item and ignores the rest.
                    return TypedValueCreate.CreateBooleanTypedValue(dataType, itemValues.FirstOrDefault());
                case MFDataType.MFDatatypeFloating:
                    // The culture is passed on for number parsing.
                    return TypedValueCreate.CreateFloatingTypedValue(dataType, itemValues.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(dataType, itemValues.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(dataType, itemValues.FirstOrDefault(), culture);
                case MFDataType.MFDatatypeDate:
                    // Date and time types also receive itemFormat as the expected input format.
                    return TypedValueCreate.CreateDateTypedValue(dataType, itemValues.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(dataType, itemValues.FirstOrDefault(), culture, itemFormat);
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(dataType, itemValues.FirstOrDefault(), culture, itemFormat);
                default:
                    // Other data types, such as lookups reached through a SimpleValue result type,
                    // give an empty value.
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
            }
        }
        #endregion
    }
}
