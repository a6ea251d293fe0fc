using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Converts expressions, strings, nullable values, IDs and names into TypedValue instances;
    /// every factory starts from a NULL value of the requested type, so empty input never leaves
    /// the value unset.
    /// </summary>
    public static class TypedValueCreate
    {
        #region Dynamic Property Value - Public

        /// <summary>
        /// Evaluate Placeholder template expression and create <see cref="TypedValue"/> instance as a result of the evaluation.
        /// </summary>
        /// <param name="sourceObject">Source object for placeholders replacement.</param>
        /// <param name="expression">Expression containing placeholders.</param>
        /// <param name="dataType">Return value data type.</param>
        /// <param name="valueList">Return value value list.</param>
        /// <returns>New typed value instance.</returns>
        public static TypedValue CreateDynamicTypedValue(this ObjVerEx sourceObject, string expression, MFDataType dataType, int valueList)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return CreateEmptyTypedValue(dataType);
            }

            var expanded = ExpandPlaceholders(sourceObject, expression);

            if (dataType == MFDataType.MFDatatypeBoolean ||
                dataType == MFDataType.MFDatatypeLookup ||
                dataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                // Boolean and lookup results are read as typed values instead of text so that
                // lookup item IDs are kept; an expansion with no values yields an empty value of
                // the requested type.
                var res = expanded?.GetExpandedValues<TypedValue>()?.ToList();
                if (res == null || !res.Any())
                {
                    return CreateEmptyTypedValue(dataType);
                }

                return CreateComplexTypedValue(dataType, res, valueList);
            }

            // All other types are parsed from the expanded text; a null expansion (no source
            // object) passes null, which the string parsers turn into an empty value.
            return CreateSimpleTypedValue(dataType, expanded?.Text);
        }

        /// <summary>
        /// Create empty typed value for given data type.
        /// </summary>
        /// <param name="dataType">Datatype for empty value.</param>
        /// <returns>Empty typed value.</returns>
        public static TypedValue CreateEmptyTypedValue(this MFDataType dataType)
        {
            var value = new TypedValue();
            value.SetValueToNULL(dataType);
            return value;
        }

        /// <summary>
        /// Create typed value with given text and datatype.
        /// </summary>
        /// <param name="dataType">Typed value datatype - text or multiline text.</param>
        /// <param name="text">Data value.</param>
        /// <returns>New instance of typed value.</returns>
        public static TypedValue CreateTextTypedValue(this MFDataType dataType, string text)
        {
            var value = new TypedValue();
            value.SetValue(dataType, text);
            return value;
        }

        /// <summary>
        /// Create boolean typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be boolean).</param>
        /// <param name="value">Boolean value as a string.</param>
        /// <returns>Typed value with datatype boolean.</returns>
        public static TypedValue CreateBooleanTypedValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            // The parse below reads the string in the user's culture, so "1,5" is 1.5 under a
            // comma-decimal culture but fails or reads differently under another; the call changes
            // the culture of the whole thread, not only this method.
            Culture.SetThreadCultureToUserCulture();
            if (bool.TryParse(value, out bool bval))
            {
                res.SetValue(dataType, bval);
            }
            else
            {
                // An unparsable non-empty string throws instead of returning an empty value; only
                // null or whitespace input gives an empty boolean.
                throw new Exception("Error converting value " + value + " to boolean.");
            }

            return res;
        }

        /// <summary>
        /// Create boolean typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be boolean).</param>
        /// <param name="value">Boolean value.</param>
        /// <returns>Typed value with datatype boolean.</returns>
        public static TypedValue CreateBooleanTypedValue(this MFDataType dataType, bool? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create floating point typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be floating point).</param>
        /// <param name="value">Floating point value as a string.</param>
        /// <returns>Typed value with datatype floating point.</returns>
        public static TypedValue CreateFloatingTypedValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            // TryParse reads decimal and thousands separators in the current thread culture, so
            // "1.234" is 1234 under a culture that uses "." for thousands.
            Culture.SetThreadCultureToUserCulture();
            if (double.TryParse(value, out double dval))
            {
                res.SetValue(dataType, dval);
            }
            else
            {
                throw new Exception("Error converting value " + value + " to float point number.");
            }

            return res;
        }

        /// <summary>
        /// Create floating point typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be floating point).</param>
        /// <param name="value">Floating point value.</param>
        /// <returns>Typed value with datatype floating point.</returns>
        public static TypedValue CreateFloatingTypedValue(this MFDataType dataType, float? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create integer typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be integer).</param>
        /// <param name="value">Integer value as a string.</param>
        /// <returns>Typed value with datatype integer.</returns>
        public static TypedValue CreateIntegerTypedValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            Culture.SetThreadCultureToUserCulture();
            // Values outside the Int32 range, such as "3000000000", fail to parse and throw; those
            // need the 64-bit variant.
            if (int.TryParse(value, out int ival))
            {
                res.SetValue(dataType, ival);
            }
            else
            {
                throw new Exception("Error converting value " + value + " to integer.");
            }

            return res;
        }

        /// <summary>
        /// Create integer typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be integer).</param>
        /// <param name="value">Integer value.</param>
        /// <returns>Typed value with datatype integer.</returns>
        public static TypedValue CreateIntegerTypedValue(this MFDataType dataType, int? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create long integer typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be long integer).</param>
        /// <param name="value">Long integer value as a string.</param>
        /// <returns>Typed value with datatype long integer.</returns>
        public static TypedValue CreateInteger64TypedValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            Culture.SetThreadCultureToUserCulture();
            if (long.TryParse(value, out long lval))
            {
                res.SetValue(dataType, lval);
            }
            else
            {
                throw new Exception("Error converting value " + value + " to long.");
            }

            return res;
        }

        /// <summary>
        /// Create long integer typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be long integer).</param>
        /// <param name="value">Long integer value.</param>
        /// <returns>Typed value with datatype long integer.</returns>
        public static TypedValue CreateInteger64TypedValue(this MFDataType dataType, long? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create date typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be date).</param>
        /// <param name="value">Date value as a string.</param>
        /// <returns>Typed value with datatype date.</returns>
        public static TypedValue CreateDateTypedValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            Culture.SetThreadCultureToUserCulture();
            if (DateTime.TryParse(value, out DateTime dateValue))
            {
                // The parsed date is relabelled as UTC without shifting its clock value, so
                // "2.3.2020 23:00" stays 23:00 and the time zone is not converted.
                res.SetValue(dataType, DateTime.SpecifyKind(dateValue, DateTimeKind.Utc));
            }
            else
            {
                throw new Exception("Error converting value " + value + " to date.");
            }

            return res;
        }

        /// <summary>
        /// Create date typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be date).</param>
        /// <param name="value">Date value.</param>
        /// <returns>Typed value with datatype date.</returns>
        public static TypedValue CreateDateTypedValue(this MFDataType dataType, DateTime? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create time typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be time).</param>
        /// <param name="value">Time value as a string.</param>
        /// <returns>Typed value with datatype time.</returns>
        public static TypedValue CreateTimeTypedValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            Culture.SetThreadCultureToUserCulture();
            if (DateTime.TryParse(value, out DateTime dateValue))
            {
                // Only an unspecified kind is marked as UTC; strings with an offset or "Z" come
                // back as local time from TryParse and keep that kind.
                if (dateValue.Kind == DateTimeKind.Unspecified)
                {
                    dateValue = DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
                }

                res.SetValue(dataType, dateValue);
            }
            else
            {
                throw new Exception("Error converting value " + value + " to time.");
            }

            return res;
        }

        /// <summary>
        /// Create time typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be time).</param>
        /// <param name="value">Time value.</param>
        /// <returns>Typed value with datatype time.</returns>
        public static TypedValue CreateTimeTypedValue(this MFDataType dataType, DateTime? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create timestamp typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be timestamp).</param>
        /// <param name="value">Timestamp value as a string.</param>
        /// <returns>Typed value with datatype timestamp.</returns>
        public static TypedValue CreateTimestampTypeValue(this MFDataType dataType, string value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (string.IsNullOrWhiteSpace(value))
            {
                return res;
            }

            Culture.SetThreadCultureToUserCulture();
            // A string that reads as a date wins; only when date parsing fails is the string tried
            // as a number, which is passed to the timestamp as a double.
            if (DateTime.TryParse(value, out DateTime dateValue))
            {
                res.SetValue(dataType, dateValue);
            }
            else if (double.TryParse(value, out double doubleValue))
            {
                res.SetValue(dataType, doubleValue);
            }
            else
            {
                throw new Exception("Error converting value " + value + " to timestamp.");
            }

            return res;
        }

        /// <summary>
        /// Create timestamp typed value.
        /// </summary>
        /// <param name="dataType">Datatype (must be timestamp).</param>
        /// <param name="value">Timestamp value.</param>
        /// <returns>Typed value with datatype timestamp.</returns>
        public static TypedValue CreateTimestampTypeValue(this MFDataType dataType, DateTime? value)
        {
            var res = new TypedValue();
            res.SetValueToNULL(dataType);
            if (value != null)
            {
                res.SetValue(dataType, value.Value);
            }

            return res;
        }

        /// <summary>
        /// Create lookup typed value.
        /// </summary>
        /// <param name="idOrGuid">Lookup item ID or GUID as a string.</param>
        /// <param name="valueListId">ID of the value list.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <returns>Typed value with datatype lookup.</returns>
        public static TypedValue CreateLookupTypedValue(string idOrGuid, int valueListId, Vault vault)
        {
            Culture.SetThreadCultureToUserCulture();
            var lookup = new Lookup();

            // A GUID is resolved to an item ID within the value list; a plain number is used
            // directly as the item ID. Anything else throws.
            if (MFUtils.IsValidGuid(idOrGuid))
            {

                var id = vault?.ValueListItemOperations?.GetValueListItemIDByGUID(valueListId, idOrGuid);
                if (id == null)
                {
                    // A null ID here also covers a null vault, since the whole chain
                    // short-circuits to null.
                    throw new Exception("PropertySetError");
                }

                lookup.ObjectType = valueListId;
                lookup.Item = id.Value;
            }
            else
            {
                if (!int.TryParse(idOrGuid, out int id))
                {
                    throw new Exception("PropertySetError");
                }

                // The object type is set to the value list on both the GUID and numeric paths.
                lookup.ObjectType = valueListId;
                lookup.Item = id;
            }

            // The display name is looked up again by ID; with a null vault it stays null and the
            // lookup still holds the item ID.
            lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;

            TypedValue res = new TypedValue();
            res.SetValueToLookup(lookup);
            return res;
        }

        /// <summary>
        /// Create lookup typed value.
        /// </summary>
        /// <param name="id">Lookup item ID.</param>
        /// <param name="valueListId">ID of the value list.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <returns>Typed value with datatype lookup.</returns>
        public static TypedValue CreateLookupTypedValue(int id, int valueListId, Vault vault)
        {
            Lookup lookup = new Lookup();
            lookup.ObjectType = valueListId;
            lookup.Item = id;
            lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;

            var res = new TypedValue();
            res.SetValueToLookup(lookup);
            return res;
        }

        /// <summary>
        /// Create lookup typed value by item name. Item name can be title, contact name or valuelist name if valuelist is declared also as object type.
        /// </summary>
        /// <param name="title">Lookup item name - title, contact name or valuelist name if valuelist is declared also as object type.</param>
        /// <param name="valueListId">ID of the value list.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <param name="createIfNotExists">If lookup item doesn't exist, create a new one.</param>
        /// <param name="classId">Lookup item class ID. If set, it'll take priority when filter for existing lookup items. Also, it's used for setting the class if the lookup item is created.</param>
        /// <param name="searchTimeoutInSeconds">Timeout for filter search.</param>
        /// <param name="ownerItemId">ID of the owner item (used when creation of new value list item).</param>
        /// <param name="parentItemId">ID of the parent item (used when creation of new value list item).</param>
        /// <returns>Typed value with datatype lookup.</returns>
        public static TypedValue CreateLookupTypedValueByName(string title, int valueListId, Vault vault, bool createIfNotExists = false, 
            int classId = -1, int searchTimeoutInSeconds = 60, int ownerItemId = -1, int parentItemId = -1)
        {
            // Names are searched as objects when the value list is a real object type, otherwise
            // as value list items; when nothing is found or created the result is an empty lookup,
            // not an exception.
            int? idToLookFor;
            var vl  = vault?.ValueListOperations?.GetValueList(valueListId);
            if (vl == null)
            {
                return CreateEmptyTypedValue(MFDataType.MFDatatypeLookup);
            }

            if (vl.RealObjectType)
            {
                // With createIfNotExists a missing object is created with the given class, and
                // owner and parent IDs are not used; for value list items the class is not used
                // and owner and parent apply.
                idToLookFor = createIfNotExists ? 
                    GetOrCreateObject(title, valueListId, classId, vault, searchTimeoutInSeconds)?.ID : 
                    GetObject(title, valueListId, vault, searchTimeoutInSeconds)?.ID;
            }
            else
            {
                idToLookFor = createIfNotExists ? 
                    ValueListItemCreation.GetOrCreateValueListItem(vault, title, valueListId, ownerItemId, parentItemId)?.ID : 
                    ValueListItemFetch.GetValueListItem(vault, valueListId, title)?.ID;
            }

            if (idToLookFor == null)
            {
                return CreateEmptyTypedValue(MFDataType.MFDatatypeLookup);
            }

            return CreateLookupTypedValue(idToLookFor.Value, valueListId, vault);
        }

        /// <summary>
        /// Create multiselect lookup typed value.
        /// </summary>
        /// <param name="idsOrGuids">Lookup item IDs or GUIDs as a string.</param>
        /// <param name="valueListId">ID of the value list.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <returns>Typed value with datatype multiselect lookup.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValue(IEnumerable<string> idsOrGuids, int valueListId, Vault vault)
        {
            Culture.SetThreadCultureToUserCulture();

            var lookups = new Lookups();
            // A null collection gives an empty multiselect lookup; one invalid entry throws and
            // discards all entries already resolved.
            foreach (string idOrGuid in idsOrGuids ?? new string[] { })
            {
                LookupClass lookup = new LookupClass();
                if (MFUtils.IsValidGuid(idOrGuid))
                {
                    var id = vault?.ValueListItemOperations?.GetValueListItemIDByGUID(valueListId, idOrGuid);
                    if (id == null)
                    {
                        throw new Exception("PropertySetError");
                    }

                    lookup.Item = id.Value;
                }
                else
                {
                    if (!int.TryParse(idOrGuid, out int id))
                    {
                        throw new Exception("PropertySetError");
                    }

                    lookup.Item = id;
                }

                lookup.ObjectType = valueListId;
                lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;
                // -1 appends the lookup at the end, so the order of the input is kept.
                lookups.Add(-1, lookup);
            }

            TypedValue res = new TypedValue();
            res.SetValueToMultiSelectLookup(lookups);
            return res;
        }

        /// <summary>
        /// Create multiselect lookup typed value.
        /// </summary>
        /// <param name="ids">Lookup item IDs.</param>
        /// <param name="valueListId">ID of the value list.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <returns>Typed value with datatype multiselect lookup.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValue(IEnumerable<int> ids, int valueListId, Vault vault)
        {
            var lookups = new Lookups();
            foreach (int id in ids ?? new int[] { })
            {
                LookupClass lookup = new LookupClass();
                lookup.Item = id;
                lookup.ObjectType = valueListId;
                lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;
                lookups.Add(-1, lookup);
            }

            var res = new TypedValue();
            res.SetValueToMultiSelectLookup(lookups);
            return res;
        }

        /// <summary>
        /// Create multiselect lookup typed value.
        /// </summary>
        /// <param name="titles">Lookup item titles (or contact names or name if valuelist is specified to be an owner).</param>
        /// <param name="valueListId">ID of the value list.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <param name="createIfNotExists">If value list item doesn't exist, create a new one.</param>
        /// <param name="classId">Lookup item class ID. If set, it'll take priority when filter for existing lookup items. Also, it's used for setting the class if the lookup item is created.</param>
        /// <param name="searchTimeoutInSeconds">Timeout for filter search.</param>
        /// <param name="ownerItemId">ID of the owner item (used when creation of new value list item).</param>
        /// <param name="parentItemId">ID of the parent item (used when creation of new value list item).</param>
        /// <param name="itemsSeparator">Items separator for the list of <paramref name="titles"/>.</param>
        /// <returns>Typed value with datatype multiselect lookup.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValueByName(string titles, int valueListId, Vault vault, bool createIfNotExists = false,
            int classId = -1, int searchTimeoutInSeconds = 60, int ownerItemId = -1, int parentItemId = -1, string itemsSeparator = ";")
        {
            List<int> idsToLookFor;
            var vl = vault?.ValueListOperations?.GetValueList(valueListId);
            if (vl == null)
            {
                return CreateEmptyTypedValue(MFDataType.MFDatatypeMultiSelectLookup);
            }

            if (vl.RealObjectType)
            {
                var foundObjects = createIfNotExists ?
                    GetOrCreateObjects(titles, valueListId, classId, vault, searchTimeoutInSeconds, itemsSeparator) :
                    GetObjects(titles, valueListId, vault, searchTimeoutInSeconds, itemsSeparator);

                // Null results are dropped, so titles that match nothing are skipped instead of
                // failing the whole value.
                idsToLookFor = foundObjects?.Where((o) => o != null).Select((o) => o.ID).ToList();
            }
            else
            {
                var foundVli = createIfNotExists ?
                    ValueListItemCreation.GetOrCreateValueListItems(vault, titles, valueListId, ownerItemId, parentItemId, itemsSeparator) :
                    ValueListItemFetch.GetValueListItems(vault, titles, valueListId);

                // For plain value lists the separator is passed only when creating; the fetch call
                // takes no separator argument.
                idsToLookFor = foundVli?.Where((vli) => vli != null).Select((vli) => vli.ID).ToList();
            }

            // If no title resolved to an ID the value is an empty multiselect lookup.
            if (idsToLookFor == null || !idsToLookFor.Any())
            {
                return CreateEmptyTypedValue(MFDataType.MFDatatypeMultiSelectLookup);
            }

            return CreateMultiSelectLookupTypedValue(idsToLookFor, valueListId, vault);
        }

        #endregion Dynamic Property Value - Public

        #region Dynamic Property Value - Private

        /// <summary>
        /// Populate list of <see cref="ObjVerEx"/> for given list of titles.
        /// </summary>
        /// <param name="titles">List of titles of objects in M-Files.</param>
        /// <param name="objTypeID">Object type ID of the objects in M-Files.</param>
        /// <param name="classID">Class ID of the objects in M-Files.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <param name="searchTimeoutInSeconds">Timeout for search filter.</param>
        /// <param name="itemsSeparator">String separator for list of <paramref name="titles"/>.</param>
        /// <returns>List of fully populated <see cref="ObjVerEx"/> objects.</returns>
        private static IEnumerable<ObjVerEx> GetOrCreateObjects(string titles, int objTypeID, int classID, Vault vault, 
            int searchTimeoutInSeconds, string itemsSeparator = ";")
        {
            var res = new List<ObjVerEx>();
            // Empty segments such as in "a;;b" are removed, but whitespace around names is kept,
            // so " b" is searched with its leading space.
            var parsedTitles = titles?.Split(new string[] { itemsSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach(var title in parsedTitles ?? new string[] { })
            {
                var obj = GetOrCreateObject(title, objTypeID, classID, vault, searchTimeoutInSeconds);
                if (obj != null)
                {
                    res.Add(obj);
                }
            }

            return res;
        }

        /// <summary>
        /// Populate list of <see cref="ObjVerEx"/> for given list of titles.
        /// </summary>
        /// <param name="titles">List of titles of objects in m-Files.</param>
        /// <param name="objTypeID">Object type ID of the objects in M-Files.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <param name="searchTimeoutInSeconds">Timeout for search filter.</param>
        /// <param name="itemsSeparator">String separator for list of <paramref name="titles"/>.</param>
        /// <returns>List of fully populated <see cref="ObjVerEx"/> objects.</returns>
        private static IEnumerable<ObjVerEx> GetObjects(string titles, int objTypeID, Vault vault, int searchTimeoutInSeconds, string itemsSeparator = ";")
        {
            var res = new List<ObjVerEx>();
            var parsedTitles = titles?.Split(new string[] { itemsSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var title in parsedTitles ?? new string[] { })
            {
                var obj = GetObject(title, objTypeID, vault, searchTimeoutInSeconds);
                if (obj != null)
                {
                    res.Add(obj);
                }
            }

            return res;
        }

        /// <summary>
        /// Get <see cref="ObjVerEx"/> for given title or create a new object with given title and return fully populated version.
        /// </summary>
        /// <param name="title">Title of object in M-Files that should be found or created.</param>
        /// <param name="objTypeID">Object type ID of the object in M-Files.</param>
        /// <param name="classID">Class ID of the object in M-Files.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <param name="searchTimeoutInSeconds">Timeout for search filter.</param>
        /// <returns>Fully populated <see cref="ObjVerEx"/> of found or created object.</returns>
        /// <exception cref="ArgumentNullException">triggers when no <see cref="Vault.ObjectOperations"/> are available.</exception>
        private static ObjVerEx GetOrCreateObject(string title, int objTypeID, int classID, Vault vault, int searchTimeoutInSeconds)
        {
            if (vault?.ObjectOperations == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            // An existing object with the same name or title is returned first, so repeated calls
            // with one title do not create duplicates.
            var obj = GetObject(title, objTypeID, vault, searchTimeoutInSeconds);
            if (obj != null)
            {
                return obj;
            }

            var propBuilder = new MFPropertyValuesBuilder(vault);
            propBuilder.SetTitle(title, classID);
            propBuilder.SetClass(classID);

            int newObjId = vault.ObjectOperations.CreateNewObjectExQuick(objTypeID, propBuilder.Values, null, false, true);
            // A newly created object is always version 1, so the version is built directly instead
            // of being read back from the vault.
            return ObjVerEx.Parse(vault, $"({objTypeID}-{newObjId}-1)");
        }

        /// <summary>
        /// Get <see cref="ObjVerEx"/> for given title.
        /// </summary>
        /// <param name="title">Title of object in M-Files that should be found.</param>
        /// <param name="objTypeID">Object type ID of the object in M-Files.</param>
        /// <param name="vault">M-Files vault connection.</param>
        /// <param name="searchTimeoutInSeconds">Timeout for search filter.</param>
        /// <returns>Fully populated <see cref="ObjVerEx"/>.</returns>
        private static ObjVerEx GetObject(string title, int objTypeID, Vault vault, int searchTimeoutInSeconds)
        {
            var searchBuilder = new MFSearchBuilder(vault);
            searchBuilder.ObjType(objTypeID);
            searchBuilder.Deleted(false);
            // The search matches name or title across all classes of the type and skips deleted
            // objects; FindOneEx returns a single match when several share the name.
            searchBuilder.Conditions.NameOrTitle(title);

            return searchBuilder.FindOneEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, searchTimeoutInSeconds);
        }

#pragma warning disable S3400 // Methods should return constants
        /// <summary>
        /// Add custom placeholders and evaluate (expand) expression as a simple string with replaced placeholders.
        /// </summary>
        /// <param name="sourceObject">Source M-Files object instance.</param>
        /// <param name="expression">Expression containing placeholders.</param>
        /// <returns>Expanded placeholder template resulting object.</returns>
        private static ExpandedPlaceholderTemplate ExpandPlaceholders(ObjVerEx sourceObject, string expression)
        {
            var settings = new PlaceholderTemplateSettings
            {
                HideMissingValues = true,
                CommandProviders = CommandProviders.GetDefaultProviders()
            };
            // Adds a command provider registered under "." on top of the default providers, so
            // templates can refer to the source object through it.
            settings.CommandProviders?.Add(new PlaceholderCommandProvider<Placeholders.SelfPlaceholder>("."));

            // A null source object gives a null expansion, which callers turn into an empty value.
            return sourceObject?.ExpandPlaceholders(expression, settings);
        }
#pragma warning restore S3400 // Methods should return constants
        #endregion Dynamic Property Value - Private

        #region Dynamic Full TypedValue - Help Methods

        /// <summary>
        /// Create new simple typed value of given data type with value.
        /// </summary>
        /// <param name="dataType">Data type.</param>
        /// <param name="value">String data value.</param>
        /// <returns>New <see cref="TypedValue"/> instance.</returns>
        internal static TypedValue CreateSimpleTypedValue(MFDataType dataType, string value)
        {
            // Types not listed, such as boolean and lookups, fall to the default branch and always
            // give an empty value here.
            Culture.SetThreadCultureToUserCulture();
            switch (dataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    return CreateTextTypedValue(dataType, value);
                case MFDataType.MFDatatypeFloating:
                    return CreateFloatingTypedValue(dataType, value);
                case MFDataType.MFDatatypeInteger:
                    return CreateIntegerTypedValue(dataType, value);
                case MFDataType.MFDatatypeInteger64:
                    return CreateInteger64TypedValue(dataType, value);
                case MFDataType.MFDatatypeDate:
                    return CreateDateTypedValue(dataType, value);
                case MFDataType.MFDatatypeTime:
                    return CreateTimeTypedValue(dataType, value);
                case MFDataType.MFDatatypeTimestamp:
                    return CreateTimestampTypeValue(dataType, value);
                default:
                    return CreateEmptyTypedValue(dataType);
            }
        }

        /// <summary>
        /// Create new complex typed value of given data type using collection of existing values and specific value list.
        /// </summary>
        /// <param name="dataType">Datatype.</param>
        /// <param name="expanded">Collection of typed values.</param>
        /// <param name="valueList">Specific value list ID.</param>
        /// <returns>New <see cref="TypedValue"/> instance.</returns>
        internal static TypedValue CreateComplexTypedValue(MFDataType dataType, IEnumerable<TypedValue> expanded, int valueList)
        {
            TypedValue typedValue = new TypedValue();
            switch (dataType)
            {
                case MFDataType.MFDatatypeBoolean:
                    // Only the first expanded value is used; a value that is not a boolean becomes
                    // null and so an empty boolean.
                    return CreateBooleanTypedValue(dataType, expanded?.FirstOrDefault()?.Value as bool?);
                case MFDataType.MFDatatypeLookup:
                    // Several expanded values for a single lookup keep only the first lookup, and
                    // the rest are dropped.
                    var lookup = expanded?.ToLookups(valueList)?.Cast<Lookup>().FirstOrDefault();
                    typedValue.SetValueToLookup(lookup);
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    var lookups = expanded?.ToLookups(valueList);
                    typedValue.SetValueToMultiSelectLookup(lookups);
                    break;
                default:
                    // Any other type returns the first expanded value as is, which may be null.
                    typedValue = expanded?.FirstOrDefault();
                    break;
            }

            return typedValue;
        }
        #endregion Dynamic Full TypedValue - Help Methods
    }
}
