using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Each Try method returns null on any exception, so callers cannot tell why a lookup failed.
    /// </summary>
    public static class LookupExtensions
    {
        /// <summary>
        /// Tries to create a <see cref="MFilesAPI.Lookup"/>.
        /// Will return <see langword="null"/> on failure.
        /// </summary>
        public static MFilesAPI.Lookup TryCreateLookupToObjectOrValueListItem(this Vault vault, int objectTypeId, int item)
        {
            try
            {
                return vault.CreateLookupToObjectOrValueListItem(objectTypeId, item);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Constructs a valid object or value list item lookup.
        /// NOTE: For object type lookups, does NOT require the class ID!
        /// </summary>
        /// <param name="objectTypeOrValueListId">The ID of the object type or value list.</param>
        /// <param name="item">The internal ID of the object or value list item.</param>
        /// <returns>A valid lookup object or value list item lookup.</returns>
        /// <exception cref="Exception">Exception thrown here make the lookup invalid in some other way.</exception>
        public static Lookup CreateLookupToObjectOrValueListItem(this Vault vault, int objectTypeOrValueListId, int item)
        {
            // Value lists and object types are read through the same call; RealObjectType decides
            // which lookup is built.
            ObjType objectType = vault?.ValueListOperations?.GetValueList(objectTypeOrValueListId);
            if (objectType == null)
                throw new Exception("Invalid object type or value list ID.");

            // Real object types need an object lookup; other lists are looked up as value list
            // items by ID.
            if (objectType.RealObjectType)
                return vault.CreateLookupToObject(objectTypeOrValueListId, item);
            else
                return CreateLookupToValueList(vault, objectTypeOrValueListId, item);
        }

        /// <summary>
        /// Tries to create a <see cref="MFilesAPI.Lookup"/>.
        /// Will return <see langword="null"/> on failure.
        /// </summary>
        public static MFilesAPI.Lookup TryCreateLookupToObjectOrValueListItem(this Vault vault, int objectTypeId, int objectClassId, string itemIdOrGuidOrName)
        {
            try
            {
                return vault.CreateLookupToObjectOrValueListItem(objectTypeId, objectClassId, itemIdOrGuidOrName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Constructs a valid object or value list item lookup.
        /// </summary>
        /// <param name="objectTypeOrValueListId">The ID of the object type or value list.</param>
        /// <param name="objectClassId">The ID of the object class.</param>
        /// <param name="itemIdOrGuidOrName">The internal ID, GUID or name of the object or value list item.</param>
        /// <returns>A valid lookup object type or value list item lookup.</returns>
        /// <exception cref="Exception">Exception thrown here make the lookup invalid in some other way.</exception>
        public static Lookup CreateLookupToObjectOrValueListItem(this Vault vault, int objectTypeOrValueListId, int objectClassId, string itemIdOrGuidOrName)
        {
            ObjType objectType = vault?.ValueListOperations?.GetValueList(objectTypeOrValueListId);
            if (objectType == null)
                throw new Exception("Invalid object type or value list ID.");

            if (objectType.RealObjectType)
                return vault.CreateLookupToObject(objectTypeOrValueListId, objectClassId, itemIdOrGuidOrName);
            else
                return vault.CreateLookupToValueList(objectTypeOrValueListId, itemIdOrGuidOrName);
        }

        /// <summary>
        /// Tries to create a <see cref="MFilesAPI.Lookup"/>.
        /// Will return <see langword="null"/> on failure.
        /// </summary>
        public static MFilesAPI.Lookup TryCreateLookupToObject(this Vault vault, int objectTypeId, int objectClassId, string itemIdOrGuidOrName)
        {
            try
            {
                return vault.CreateLookupToObject(objectTypeId, objectClassId, itemIdOrGuidOrName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Constructs a valid object type lookup.
        /// </summary>
        /// <param name="objectTypeId">The ID of the object type.</param>
        /// <param name="objectClassId">The ID of the object class.</param>
        /// <param name="itemIdOrGuidOrName">The internal ID, GUID or name of the object or value list item.</param>
        /// <returns>A valid lookup object type.</returns>
        /// <exception cref="Exception">Exception thrown here make the lookup invalid in some way.</exception>
        public static Lookup CreateLookupToObject(this Vault vault, int objectTypeId, int objectClassId, string itemIdOrGuidOrName)
        {
            Lookup lookup = new Lookup();

            // A GUID is checked first, so a string that is a valid GUID is never read as a name.
            if (MFUtils.IsValidGuid(itemIdOrGuidOrName))
            {
                // A Guid has been given, no worries about classes to look it up
                lookup.ItemGUID = itemIdOrGuidOrName;
                return vault.CreateLookupToObject(objectTypeId, vault.ObjectOperations.GetObjIDByGUID(itemIdOrGuidOrName).ID);
            }
            else if (Int32.TryParse(itemIdOrGuidOrName, out int itemId))
            {
                // A number has been given, this is an ID, so no need to lookup the object in order to translate it, we can directly do it.
                return vault.CreateLookupToObject(objectTypeId, itemId);
            }
            else
            {
                // Well...., not a number, not a guid, so we got a name... the only way to find it then is to search on it.
                ObjVerEx objEx = ObjectExtensions.TryGetObject(vault, objectTypeId, objectClassId, itemIdOrGuidOrName, 60, null);
                if (objEx != null)
                {
                    lookup.Item = objEx.ID;
                    lookup.DisplayValue = objEx.Title;
                }
            }

            // Reached for name input; a lookup with no item ID above zero counts as
            // failed.
            if (lookup.Item < 1)
                throw new Exception("PropertySetError");

            return lookup;
        }

        /// <summary>
        /// Tries to create a <see cref="MFilesAPI.Lookup"/>.
        /// Will return <see langword="null"/> on failure.
        /// </summary>
        public static MFilesAPI.Lookup TryCreateLookupToObject(this Vault vault, int objectTypeId, int item)
        {
            try
            {
                return vault.CreateLookupToObject(objectTypeId, item);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Constructs a valid object type lookup.
        /// </summary>
        /// <param name="objectTypeId">The ID of the object type.</param>
        /// <param name="item">The internal ID of the object or value list item.</param>
        /// <returns>A valid lookup object type.</returns>
        /// <exception cref="Exception">Exception thrown here make the lookup invalid in some way.</exception>
        public static Lookup CreateLookupToObject(this Vault vault, int objectTypeId, int item)
        {
            Lookup lookup = new Lookup();
            lookup.Item = item;
            lookup.ObjectType = objectTypeId;
            // Uses the title of version 1, which may differ from the current title; an object that
            // does not exist makes this throw.
            lookup.DisplayValue = new ObjVerEx(vault, objectTypeId, item, 1).Title;
            return lookup;
        }

        /// <summary>
        /// Tries to create a <see cref="MFilesAPI.Lookup"/>.
        /// Will return <see langword="null"/> on failure.
        /// </summary>
        public static MFilesAPI.Lookup TryCreateLookupToValueList(this Vault vault, int valueListId, string itemIdOrGuidOrName)
        {
            try
            {
                return vault.CreateLookupToValueList(valueListId, itemIdOrGuidOrName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Constructs a valid value list item lookup.
        /// </summary>
        /// <param name="valueListId">The ID of the value list.</param>
        /// <param name="itemIdOrGuidOrName">The internal ID, GUID or name of the value list item.</param>
        /// <returns>A valid lookup value list item lookup.</returns>
        /// <exception cref="Exception">Exception thrown here make the lookup invalid in some way.</exception>
        public static Lookup CreateLookupToValueList(this Vault vault, int valueListId, string itemIdOrGuidOrName)
        {
            Lookup lookup = new Lookup();

            if (MFUtils.IsValidGuid(itemIdOrGuidOrName))
            {
                lookup.ItemGUID = itemIdOrGuidOrName;
                // The item and its display name are read with the GUID just set.
                MFilesAPI.ValueListItem guidItem = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, vault.ValueListItemOperations.GetValueListItemIDByGUID(valueListId, itemIdOrGuidOrName));
                if (guidItem != null)
                {
                    lookup.Item = guidItem.ID;
                    lookup.DisplayValue = guidItem.Name;
                }
            }
            else if (Int32.TryParse(itemIdOrGuidOrName, out int itemId))
            {
                // This overload returns null for an unknown item instead of throwing.
                lookup = CreateLookupToValueList(vault, valueListId, itemId);
            }
            else
            {
                // Name matching is exact and case-sensitive, and the first item with that name
                // wins.
                MFilesAPI.ValueListItem valueListItem = vault?.ValueListItemOperations?.GetValueListItems(valueListId)?.Cast<MFilesAPI.ValueListItem>()?.FirstOrDefault(i => i != null && i.Name == itemIdOrGuidOrName);
                if (valueListItem == null)
                    throw new Exception("PropertySetError");

                lookup.Item = valueListItem.ID;
                lookup.DisplayValue = itemIdOrGuidOrName;
            }

            return lookup;
        }

        /// <summary>
        /// Tries to create a <see cref="MFilesAPI.Lookup"/>.
        /// Will return <see langword="null"/> on failure.
        /// </summary>
        public static MFilesAPI.Lookup TryCreateLookupToValueList(this Vault vault, int valueListId, int item)
        {
            try
            {
                return CreateLookupToValueList(vault, valueListId, item);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Constructs a valid value list item lookup.
        /// </summary>
        /// <param name="valueListId">The ID of the value list.</param>
        /// <param name="item">The internal ID of the value list item.</param>
        /// <returns>A valid value list item lookup.</returns>
        /// <exception cref="Exception">Exception thrown here make the lookup invalid in some way.</exception>
        public static Lookup CreateLookupToValueList(Vault vault, int valueListId, int item)
        {
            MFilesAPI.ValueListItem valueListItem = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, item);
            if (valueListItem != null)
            {
                return new Lookup()
                {
                    Item = item,
                    DisplayValue = valueListItem.Name,
                };
            }
            // An unknown item gives null, so the Try wrapper also returns null without any
            // exception.
            return null;
        }

        public static Lookups ToLookups(this IEnumerable<int> ids, int objType)
        {
            Lookups retVal = new Lookups();
            foreach (int id in ids ?? new int[0])
            {
                // Adding at index -1 appends, keeping the input order; duplicates are kept.
                retVal.Add(-1, new Lookup() { ObjectType = objType, Item = id });
            }
            return retVal;
        }

        public static Lookups ToLookups(this IEnumerable<ObjID> objs)
        {
            Lookups retVal = new Lookups();
            foreach (ObjID id in objs ?? new ObjID[0])
            {
                if (id == null)
                    continue;

                // Version -1 points the lookup at the latest version instead of a fixed one.
                retVal.Add(-1, new Lookup()
                {
                    ObjectType = id.Type,
                    Item = id.ID,
                    Version = -1,
                });
            }
            return retVal;
        }

        public static Lookups ToLookups(this IEnumerable<MFilesAPI.TypedValue> values, int valueList)
        {
            Lookups retVal = new Lookups();
            foreach (MFilesAPI.TypedValue val in values ?? new MFilesAPI.TypedValue[0])
            {
                if (val == null)
                    continue;

                IEnumerable<Lookup> lookups = val.GetValueAsLookups()?.Cast<Lookup>();
                foreach (Lookup lookup in lookups ?? new Lookup[0])
                {
                    // Only lookups that belong to the given list are kept; others are silently
                    // dropped.
                    if (lookup?.ObjectType != valueList)
                        continue;

                    // Lookups are changed in place to point at the latest version before they are
                    // added.
                    lookup.Version = -1;
                    retVal.Add(-1, lookup);
                }
            }

            return retVal;
        }
    }
}
