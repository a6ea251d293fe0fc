using MFilesAPI;

using System;
using System.Collections.Generic;
using System.Linq;

using MFiles.VAF.Configuration;
using MFiles.VAF.Common;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Extension methods that merge, rewrite, remove and append entries of a PropertyValues
    /// collection in place.
    /// </summary>
    public static class PropertyValueExtensions
    {
        #region Methods

        /// <summary>
        /// Goes through a <see cref="ObjVer"/> and overrides the
        /// <see cref="PropertyValues"/>.
        /// </summary>
        /// <param name="propertyValues">The <see cref="PropertyValues"/> to merge.</param>
        /// <param name="propertiesToOverride">The <see cref="PropertyValues"/> to merge.</param>
        /// <param name="obj">The <see cref="ObjVer"/> to take the properties from.</param>
        public static void OverrideWithPropsFromObject(
            this PropertyValues propertyValues,
            IEnumerable<int> propertiesToOverride,
            ObjVerEx obj)
        {
            // Any null argument makes this a no-op.
            if (obj == null || propertiesToOverride == null || propertyValues == null)
                return;

            foreach (int prop in propertiesToOverride)
            {
                // Only properties that the object has and the target already contains are
                // overridden. Properties missing from the target are never added.
                if (obj.HasProperty(prop) &&
                    obj.TryGetProperty(prop, out PropertyValue p) &&
                    propertyValues.Cast<PropertyValue>().Any(pv => pv != null && pv.PropertyDef == prop))
                {
                    // Removing before adding keeps one value per definition. Add with -1 appends,
                    // so the overridden value moves to the end.
                    propertyValues.RemoveProperty(prop);
                    propertyValues.Add(-1, p);
                }
            }
        }

        /// <summary>
        /// Iterates over PropertyValues and replaces any object referencesInValue.
        /// </summary>
        /// <param name="propertyValues">The <see cref="PropertyValues"/> to search references in.</param>
        /// <param name="toReplace">The object reference to replace.</param>
        /// <param name="replaceWith">The object reference to replace with.</param>
        public static void ReplaceObjReferences(
            this PropertyValues propertyValues,
            ObjVerEx toReplace,
            ObjVerEx replaceWith)
        {
            if (propertyValues == null || toReplace == null || replaceWith == null)
                return;

            // Definitions and value lists are resolved through the vault of replaceWith.
            Vault vault = replaceWith.Vault;

            // Iterate over copy of the property collection, since we will me modifying
            // the collection as we go. 
            foreach (PropertyValue propertyValue in propertyValues.Cast<PropertyValue>().ToList())
            {
                if (propertyValue == null)
                    continue;
                
                // A property whose definition cannot be resolved is left unchanged.
                PropertyDef propertyDef =
                    vault?.PropertyDefOperations?.GetPropertyDef(propertyValue.PropertyDef) ?? null;

                // Is this a property that is connected to a valuelist?
                // NOTE: This is of course not fool-proof. Valuelists can be used
                // just as tagfields,without being connected to alist of values.
                // Wrapper properties can also have the datatype "Text" and be based on a valuelist with object as content.
                if (propertyDef == null || !propertyDef.BasedOnValueList)
                    continue;

                // Only value lists that are real object types and equal to replaceWith's type
                // qualify.
                ObjType valueList = vault?.ValueListOperations?.GetValueList(propertyDef.ValueList)
                    ?? null;

                // Is it valuelist of objects?
                if (valueList == null || !valueList.RealObjectType || valueList.ID != replaceWith.Type)
                    continue;
                
                // Is it a single object?
                if (propertyDef.DataType == MFDataType.MFDatatypeLookup)
                {
                    // A null lookup makes the comparison below false, so the property is skipped.
                    Lookup lkp = propertyValue.TypedValue?.GetValueAsLookup();

                    if (lkp?.Item == toReplace.ID)
                    {
                        // Only Item changes. The other fields of the lookup are kept as they were.
                        lkp.Item = replaceWith.ID;
                        propertyValue.TypedValue.SetValueToLookup(lkp);

                        // Re-adding the value moves it to the end of propertyValues.
                        propertyValues.RemoveProperty(propertyValue.PropertyDef);
                        propertyValues.Add(-1, propertyValue);
                    }
                }
                // Is it a multiselectobject?
                else if (propertyDef.DataType == MFDataType.MFDatatypeMultiSelectLookup)
                {
                    Lookups lookups = propertyValue.TypedValue?.GetValueAsLookups();
                    // Only the first lookup pointing at toReplace is rewritten. Further entries
                    // with the same item stay as they are.
                    Lookup foundLkp = lookups?.Cast<Lookup>().ToList().FirstOrDefault(l => l?.Item == toReplace.ID) ?? null;

                    if (foundLkp != null)
                    {
                        int index = lookups.GetLookupIndexByItem(foundLkp.Item);

                        // The rewritten lookup is appended, so [A, X, B] with X replaced by Y
                        // becomes [A, B, Y].
                        lookups.Remove(index);
                        foundLkp.Item = replaceWith.ID;
                        lookups.Add(-1, foundLkp);
                        propertyValue.TypedValue.SetValueToMultiSelectLookup(lookups);

                        propertyValues.RemoveProperty(propertyValue.PropertyDef);
                        propertyValues.Add(-1, propertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Removes props in target that has the same propertydefintion as the entries
        /// in the supplied list.
        /// </summary>
        /// <param name="propertyValues">The <see cref="PropertyValues"/> to remove properties from.</param>
        /// <param name="propertiesToRemove">The properties id's
        /// to remove from the <see cref="PropertyValues"/>.</param>
        public static void Remove(this PropertyValues propertyValues, IEnumerable<int> propertiesToRemove)
        {
            if (propertyValues == null)
                return;

            // A null list of IDs removes nothing.
            foreach (int propId in propertiesToRemove ?? new int[] { })
            {
                // IndexOf takes a property definition ID and gives -1 when it is absent.
                int index = propertyValues.IndexOf(propId);

                if (index == -1) continue;

                // Only one entry is removed per ID.
                propertyValues.Remove(index);
            }
        }

        /// <summary>
        /// Appends <paramref name="propValue"/> to <paramref name="props"/>.
        /// </summary>
        /// <param name="props">The source value.</param>
        /// <param name="propID">The ID of the propertydef for the new property.</param>
        /// <param name="propValue">The values to append. It will insert new lines for efficiency.</param>
        /// <param name="vault">Vault reference.</param>
        public static void AppendTextValue(this PropertyValues props, int propID,
            IEnumerable<string> propValue, Vault vault)
        {
            // A null vault or an unresolved definition makes this a silent no-op.
            PropertyDef propertyDef =
                vault?.PropertyDefOperations?.GetPropertyDef(propID) ?? null;

            if (propertyDef == null)
                return;

            propValue = propValue ?? new string[] { };

            // For multi-line text {"a","b"} becomes "a\nb". For other types only "a" is kept. An
            // empty list gives "" or null respectively.
            string propValueStr = propertyDef.DataType == MFDataType.MFDatatypeMultiLineText ?
                string.Join("\n", propValue) :
                propValue.FirstOrDefault();

            // When propID already exists in props, the text is added to the end of its value.
            int index = props?.IndexOf(propID) ?? -1;
            if (index != -1)
            {
                PropertyValue existing = props[index];
                string current = existing.IsEmpty() ? null : existing.TypedValue.DisplayValue;
                if (!string.IsNullOrEmpty(current))
                    propValueStr = propValueStr == null
                        ? current
                        : current + (propertyDef.DataType == MFDataType.MFDatatypeMultiLineText ? "\n" : string.Empty) + propValueStr;
                existing.TypedValue.SetValue(propertyDef.DataType, propValueStr);
                return;
            }

            Append(props, propertyDef.CreateProperty(propValueStr));
        }

        /// <summary>
        /// Appends <paramref name="prop"/> to <paramref name="props"/>.
        /// </summary>
        /// <param name="props">The source value.</param>
        /// <param name="prop">The property value to append.</param>
        public static void Append(this PropertyValues props, PropertyValue prop)
        {
            if (props == null || prop == null)
                return;

            // An existing value for the same definition wins, and prop is discarded.
            if (props.IndexOf(prop.PropertyDef) == -1)
                props.Add(-1, prop);
        }

        /// <summary>
        /// Determines whether the <see cref="PropertyValue"/> has no value.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to check.</param>
        /// <returns>True if the value is missing, uninitialized or NULL, otherwise false.</returns>
        public static bool IsEmpty(this PropertyValue prop)
        {
            // A missing value, an uninitialized value and an explicit NULL all count as empty.
            return prop?.TypedValue == null ||
                   prop.TypedValue.IsUninitialized() ||
                   prop.TypedValue.IsNULL();
        }

        #endregion
    }

    /// <summary>
    /// Provides functions for working with propertyvalues objects.
    /// Defined as extension methods to <see cref="PropertyValue"/>.
    /// </summary>
    public static class PropertyValueFetch
    {
        /// <summary>
        /// Gets the value of the <see cref="PropertyValue"/>, with type depending on the
        /// provided <see cref="MFDataType"/>
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get data from.</param>
        /// <param name="type">The <see cref="MFDataType"/> to determine mapping to .NET types.</param>
        /// <returns>An object representing the value of the property.</returns>
        public static object GetPropertyValue(this PropertyValue prop, MFDataType type)
        {
            // Any conversion error yields null, so null means either empty or not convertible.
            try
            {
                switch (type)
                {
                    case MFDataType.MFDatatypeText:
                    // Lookups come back as their display text, not as IDs.
                    case MFDataType.MFDatatypeLookup:
                    case MFDataType.MFDatatypeMultiSelectLookup:
                    case MFDataType.MFDatatypeMultiLineText:
                        return prop.AsString();
                    case MFDataType.MFDatatypeInteger:
                        return prop.AsInt();
                    case MFDataType.MFDatatypeInteger64:
                        return prop.AsLong();
                    case MFDataType.MFDatatypeFloating:
                        return prop.AsDouble();
                    case MFDataType.MFDatatypeDate:
                    // Date, time and timestamp all come back as DateTime?.
                    case MFDataType.MFDatatypeTime:
                    case MFDataType.MFDatatypeTimestamp:
                        return prop.AsDateTime();
                    case MFDataType.MFDatatypeBoolean:
                        return prop.AsBool();
                    default:
                        // Data types not listed above yield null.
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value of the <see cref="PropertyValue"/> as localized text.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get text from.</param>
        /// <returns>A nullable string representing the <see cref="PropertyValue"/> data.</returns>
        public static string AsString(this PropertyValue prop)
        {
            // A null value gives null rather than throwing.
            if (prop == null)
                return null;
            // At first glance this seems a bit strange, since it says
            // "LocalizedText", but its purpose is to get the value of booleans in the
            // correct text-value based on the local language for the user.
            // If "localized" was not used, an exception would be thrown when trying
            // to get a boolean property value. since it would be cast to a string,
            // which is illegal.
            return prop.GetValueAsLocalizedText();
        }

        /// <summary>
        /// Gets a <see cref="PropertyValue"/> as <see cref="PropertyDef"/> with
        /// <see cref="MFDataType.MFDatatypeInteger"/> or one of its connected
        /// valuelists.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get integer from.</param>
        /// <returns>The nullable result as an integer.</returns>
        public static int? AsInt(this PropertyValue prop)
        {
            if (prop == null)
                return null;
            return prop.GetValue<int?>();
        }

        /// <summary>
        /// Gets a <see cref="PropertyValue"/> as <see cref="PropertyDef"/> with
        /// <see cref="MFDataType.MFDatatypeInteger64"/> or one of its connected
        /// valuelists.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get long from.</param>
        /// <returns>The nullable result as a long.</returns>
        public static long? AsLong(this PropertyValue prop)
        {
            if (prop == null)
                return null;
            return prop.GetValue<long?>();
        }

        /// <summary>
        /// Gets a <see cref="PropertyValue"/> as <see cref="PropertyDef"/> with
        /// <see cref="MFDataType.MFDatatypeFloating"/> or one of its connected
        /// valuelists.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get decimal from.</param>
        /// <returns>The nullable result as a double.</returns>
        public static double? AsDouble(this PropertyValue prop)
        {
            if (prop == null)
                return null;
            return prop.GetValue<double?>();
        }

        /// <summary>
        /// Gets a <see cref="PropertyValue"/> as <see cref="PropertyDef"/> with
        /// a given <see cref="MFDataType"/> between <see cref="MFDataType.MFDatatypeDate"/>
        /// and <see cref="MFDataType.MFDatatypeTimestamp"/>. No time (00:00:00 to 23:59:59)
        /// for <see cref="MFDataType.MFDatatypeDate"/> and only time (01/01 00:00:00 to 12/31 23:59:59)
        /// for <see cref="MFDataType.MFDatatypeTime"/>.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get datetime from.</param>
        /// <returns>The nullable result as a <see cref="DateTime"/> object.</returns>
        public static DateTime? AsDateTime(this PropertyValue prop)
        {
            if (prop == null)
                return null;
            return prop.GetValue<DateTime?>();
        }

        /// <summary>
        /// Gets a <see cref="PropertyValue"/> as <see cref="PropertyDef"/> with
        /// <see cref="MFDataType.MFDatatypeBoolean"/>.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyValue"/> to get bool from.</param>
        /// <returns>The nullable result as a bool.</returns>
        public static bool? AsBool(this PropertyValue prop)
        {
            if (prop == null)
                return null;
            return prop.GetValue<bool?>();
        }
    }
}
