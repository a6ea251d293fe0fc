/*
 * Extension methods that edit an M-Files PropertyValues collection in place. They can override
 * entries with an object's values, repoint lookups from one object to another, remove, add and
 * concatenate values, and test for emptiness. Several methods update an entry by removing its
 * PropertyDef and re-adding the PropertyValue at index -1, which moves the property to the end of
 * the collection. Null collections or arguments mostly make a method return without change. The
 * three-argument PropertyValue Append throws instead when the property definitions differ and
 * cannot be reconciled.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Exceptions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.VAF.Helpers.Extensions.PropertyValue
{
    using PropertyValue = MFilesAPI.PropertyValue;
    using TypedValue = MFilesAPI.TypedValue;

    public static class PropertyValueExtensions
    {
        /// <summary>
        /// Karsilastirilan iki degerde varsa <paramref name="propertyValues"/> , e degeri <paramref name="obj"/> icindeki propertylerle guncellenir
        /// Destructive - ilgili property silinip , ekleniyor
        /// </summary>
        /// <param name="propertyValues"></param>
        /// <param name="propertiesToOverride"></param>
        /// <param name="obj"></param>
        public static void OverrideWithPropsFromObject(this PropertyValues propertyValues,
            IEnumerable<int> propertiesToOverride, ObjVerEx obj)
        {
            // Any null argument leaves the collection untouched.
            if (obj is null || propertiesToOverride is null || propertyValues is null)
                return;

            // A property is replaced only when the object holds a readable value and the
            // collection already contains it. Properties absent from the collection are never
            // added.
            foreach (int prop in propertiesToOverride)
            {
                if (!obj.HasProperty(prop))
                    continue;

                if (!obj.TryGetProperty(prop, out PropertyValue valueToOverride))
                    continue;

                if (propertyValues.Cast<PropertyValue>().Any(p => p?.PropertyDef == prop) is false)
                    continue;

                // Removing then adding at -1 moves the entry to the end; overriding B in [A, B, C]
                // gives [A, C, B'].
                propertyValues.RemoveProperty(prop);

                propertyValues.Add(-1, valueToOverride);
            }


        }
        #region ExtMethods

        /// <summary>
        /// Karsilastirilan propertyValues icerisindeki lookup degerleri , toReplace ObjectVerEx inin , replaceWith ile donusturulmus haline gunceller
        /// .Eger objType match etmiyorsa , continue
        /// </summary>
        /// <param name="propertyValues"></param>
        /// <param name="toReplace"></param>
        /// <param name="replaceWith"></param>
        public static void ReplaceObjReferences(this PropertyValues propertyValues,
              ObjVerEx toReplace, ObjVerEx replaceWith)
        {
            if (propertyValues is null || toReplace is null || replaceWith is null)
                return;

            Vault vault = replaceWith.Vault;

            // Iterates a snapshot, because the helpers remove and re-add entries in the live
            // collection during the loop.
            foreach (PropertyValue prop in propertyValues.Cast<PropertyValue>().ToList())
            {
                if (prop is null)
                    continue;

                // The definition tells whether the property is value-list based and which list it
                // uses; a null vault skips every property.
                PropertyDef propertyDef = vault
                    ?.PropertyDefOperations
                    ?.GetPropertyDef(prop.PropertyDef);

                if (propertyDef is null || !propertyDef.BasedOnValueList)
                    continue;

                ObjType objValueList = vault
                    ?.ValueListOperations
                    ?.GetValueList(propertyDef.ValueList);

                // Only lists that are real object types matching replaceWith's type are rewritten;
                // the type of toReplace is not checked.
                if (objValueList is null || !objValueList.RealObjectType || objValueList.ID != replaceWith.Type)
                    continue;

                // Value-list properties of any other data type are left as they are.
                if (propertyDef.DataType is MFDataType.MFDatatypeLookup)
                    propertyValues.ReplacePropertyValuesForLookup(prop, toReplace, replaceWith);
                else if (propertyDef.DataType is MFDataType.MFDatatypeMultiSelectLookup)
                    propertyValues.ReplacePropertyValuesForMultiSelectLookup(prop, toReplace, replaceWith);
            }
        }

        /// <summary>
        /// Rewrites a single lookup whose Item equals toReplace.ID so that it points to
        /// replaceWith.ID, keeping the lookup's other fields. The property then moves to the end of
        /// the collection.
        /// </summary>
        private static void ReplacePropertyValuesForLookup(
            this PropertyValues propertyValues, PropertyValue prop, ObjVerEx toReplace, ObjVerEx replaceWith)
        {
            Lookup lookup = prop.TypedValue?.GetValueAsLookup();

            // Also returns when the value is not a lookup, since a null Item never equals the ID.
            if (lookup?.Item != toReplace.ID)
                return;

            lookup.Item = replaceWith.ID;
            prop.TypedValue.SetValueToLookup(lookup);
            propertyValues.RemoveProperty(prop.PropertyDef);
            propertyValues.Add(-1, prop);
        }

        private static void ReplacePropertyValuesForMultiSelectLookup(
            this PropertyValues propertyValues, PropertyValue prop, ObjVerEx toReplace, ObjVerEx replaceWith)
        {

            Lookups lookups = prop.TypedValue?.GetValueAsLookups();
            // Only the first lookup to toReplace is rewritten; further duplicates keep the old
            // item.
            Lookup lookup = lookups?.Cast<Lookup>().ToList().FirstOrDefault(l => l?.Item == toReplace.ID);

            if (lookup is null)
                return;

            // The lookup is removed and re-added at the end, so replacing 7 in [5, 7, 9] with 12
            // gives [5, 9, 12].
            int lookupIndex = lookups.GetLookupIndexByItem(lookup.Item);

            lookups.Remove(lookupIndex);
            lookup.Item = replaceWith.ID;
            lookups.Add(-1, lookup);

            // The edited lookups must be written back to the typed value before the property is
            // swapped in the collection.
            prop.TypedValue.SetValueToMultiSelectLookup(lookups);

            propertyValues.RemoveProperty(prop.PropertyDef);
            propertyValues.Add(-1, prop);
        }

        /// <summary>
        /// Verilen propertyleri siler
        /// </summary>
        /// <param name="propertyValues"></param>
        /// <param name="propertiesToRemove"></param>
        public static void Remove(this PropertyValues propertyValues, IEnumerable<int> propertiesToRemove)
        {
            // A null ID list counts as empty, and IDs not found are ignored.
            if (propertyValues is null)
                return;

            foreach (int property in propertiesToRemove ?? new int[0])
            {
                int index = propertyValues.IndexOf(property);

                if (index != -1)
                    propertyValues.Remove(index);
            }
        }

        /// <summary>
        /// Var olan bir degerin sonuna , verilen degeri ekler
        /// </summary>
        /// <param name="props"></param>
        /// <param name="propID"></param>
        /// <param name="propValue"></param>
        /// <param name="vault"></param>
        public static void AppendTextValue(this PropertyValues props, int propID, IEnumerable<string> propValue,
            Vault vault)
        {
            // An unknown property definition or missing vault makes the call do nothing.
            PropertyDef propertyDef = vault?.PropertyDefOperations?.GetPropertyDef(propID);

            if (propertyDef is null)
                return;

            propValue = propValue ?? new string[0];

            // Multi-line text joins every string with "\n". Other types use only the first string.
            // Empty input yields null.
            string value = propertyDef.DataType is MFDataType.MFDatatypeMultiLineText
                ? string.Join("\n", propValue)
                : propValue.FirstOrDefault();

            // When the property already exists in props, the text is added to the end of its value.
            int index = props?.IndexOf(propID) ?? -1;
            if (index != -1)
            {
                PropertyValue existing = props[index];
                // Empty, uninitialized or NULL values count as no current text. With current "abc"
                // and new ["x", "y"], multi-line gives "abc\nx\ny", while single-line text gives
                // "abcx" with no separator.
                string current = existing.IsEmpty() ? null : existing.TypedValue.DisplayValue;
                if (!string.IsNullOrEmpty(current))
                    value = value is null
                        ? current
                        : current + (propertyDef.DataType is MFDataType.MFDatatypeMultiLineText ? "\n" : string.Empty) + value;
                // The existing entry is changed in place and keeps its position in the collection.
                existing.TypedValue.SetValue(propertyDef.DataType, value);
                return;
            }

            // With null props the index is -1, and Append ignores a null collection, so nothing is
            // added.
            props.Append(PropertyValueCreation.CreateProperty(propertyDef, value));
        }

        /// <summary>
        /// prop u props a ekler , eger ayni property props icerisinde yoksa
        /// </summary>
        /// <param name="props"></param>
        /// <param name="prop"></param>
        public static void Append(this PropertyValues props, PropertyValue prop)
        {
            if (props is null || prop is null)
                return;

            // An existing entry for the same PropertyDef wins; the new value is dropped rather
            // than overwriting it.
            if (props.IndexOf(prop.PropertyDef) == -1)
                props.Add(-1, prop);
        }

        /// <summary>
        /// first , second ile append edilir
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="vault"></param>
        /// <returns></returns>
        public static PropertyValue Append(this PropertyValue first, PropertyValue second, Vault vault)
        {

            // If either value is null, first is returned unchanged, even when first is itself
            // null.
            if (first is null || second is null)
                return first;

            // Different definitions are allowed only when both use the same value list. With equal
            // definitions the vault is never touched and may be null.
            if (first.PropertyDef != second.PropertyDef)
            {
                if (vault?.PropertyDefOperations is null)
                    throw new ArgumentNullException(nameof(vault));

                if (vault.PropertyDefOperations.GetPropertyDef(first.PropertyDef)?.ValueList !=
                    vault.PropertyDefOperations.GetPropertyDef(second.PropertyDef)?.ValueList)
                {
                    throw new Exception("Cannot append lookups to different value lists.");
                }
            }

            // The actual merge is left to the two-argument overload.
            return Append(first, second);
        }

        /// <summary>
        /// first , second ile append edilir
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static PropertyValue Append(this PropertyValue first, PropertyValue second)
        {
            if (first is null || second is null)
                return first;

            // The TypedValue Append extension builds the combined value. Its Value is written back
            // into first under first's own data type, so first is mutated and returned.
            TypedValue appended = first.TypedValue.Append(second.TypedValue);

            first.TypedValue?.SetValue(
                first.TypedValue.DataType,
                appended.Value);

            return first;
        }

        /// <summary>
        /// prop degeri bos mu kontrol edildi
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static bool IsEmpty(this PropertyValue prop)
          => prop?.TypedValue is null || prop.TypedValue.IsUninitialized() || prop.TypedValue.IsNULL();
        #endregion



    }
}
