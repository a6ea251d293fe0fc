/*
 * Value list item lookups by ID or by name, plus wrappers that return null instead of throwing.
 * Each single-item lookup loads every item of the list through
 * ValueListItemOperations.GetValueListItems, with external database refresh disabled. It then
 * scans the loaded items in memory and returns the first match. TryGetObjOrValueListItem picks
 * between an object search and a value list lookup using ObjType.RealObjectType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions.ValueListItem
{
    public static class ValueListItemFetch
    {
        /// <summary>
        /// Returns an empty enumeration if no match found for any title.
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="titles"></param>
        /// <param name="valueListId"></param>
        /// <returns></returns>
        public static IEnumerable<MFilesAPI.ValueListItem> GetValueListItems(
            this Vault vault,
            IEnumerable<string?>? titles,
            int valueListId,
            bool caseSensitive = false)
        {
            // Titles with no match are dropped silently, so an empty result means no title
            // matched.
            var result = new List<MFilesAPI.ValueListItem>();
            foreach (var title in titles ?? new string[0])
            {
                var vli = vault.GetValueListItem(valueListId, title, caseSensitive);
                if (vli is not null) result.Add(vli);
            }

            return result;
        }

        public static IEnumerable<MFilesAPI.ValueListItem> GetValueListItems(
            this Vault vault,
            string? titles,
            int valueListId,
            string itemsSeparator = ";")
        {
            // This overload takes no case flag, so the enumerable overload runs with its default
            // and matching is case-insensitive.
            var titleArray = titles?.Split(new[] { itemsSeparator },
                StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

            return vault.GetValueListItems(titleArray, valueListId);
        }

        public static MFilesAPI.ValueListItem? TryGetValueListItem(
            this Vault vault,
            int valueListID,
            int itemID)
        {
            try
            {
                return vault.GetValueListItem(valueListID, itemID);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static MFilesAPI.ValueListItem? GetValueListItem(
            this Vault vault,
            int valueListID,
            int itemID
            )
        {
            // The whole list is fetched on every call. A null vault, null operations object or
            // null result makes vlis null.
            var vlis = vault
                ?.ValueListItemOperations
                ?.GetValueListItems(valueListID, true, MFExternalDBRefreshType.MFExternalDBRefreshTypeNone)
                ?.Cast<MFilesAPI.ValueListItem>();

            // Returns the first item whose ID equals itemID, or null when there is none or vlis is
            // null.
            return vlis?.FirstOrDefault(vli => vli?.ID == itemID);
        }

        public static MFilesAPI.ValueListItem? TryGetValueListItem(
            this Vault vault,
            int valueListID,
            string? itemValue,
            bool caseSensitive = false)
        {
            try
            {
                return vault.GetValueListItem(valueListID, itemValue, caseSensitive);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static MFilesAPI.ValueListItem? GetValueListItem(
            this Vault vault,
            int valueListID,
            string? itemValue,
            bool caseSensitive = false
            )
        {
            var vlis = vault
                ?.ValueListItemOperations
                ?.GetValueListItems(valueListID, true, MFExternalDBRefreshType.MFExternalDBRefreshTypeNone)
                ?.Cast<MFilesAPI.ValueListItem>();
            // Case-sensitive matching uses plain string equality.
            if (caseSensitive) return vlis?.FirstOrDefault(vli => vli?.Name == itemValue);
            // Both sides are lowered with the current culture, so "Finance" matches "FINANCE". A
            // null itemValue matches only an item whose Name is null.
            return vlis?.FirstOrDefault(vli => vli?.Name?.ToLower() == itemValue?.ToLower());
        }


        public static int? TryGetObjOrValueListItem(this Vault vault, ObjType type, int objClassID, string name,
            int searchTimeoutInSeconds = 60)
        {
            // A null vault or type returns null before any search is made.
            if (vault is null || type is null)
                return null;

            // objClassID and the timeout are used only for real object types. Value lists are
            // matched by name without regard to case.
            if (type.RealObjectType)
            {
                var obj = vault.TryGetObject(type.ID, objClassID, name, searchTimeoutInSeconds);
                return obj?.ID;
            }

            var vli = vault.TryGetValueListItem(type.ID, name);
            return vli?.ID;
        }

        public static int? TryGetObjOrValueListItem(this Vault vault, ObjType type, int id,
            int searchTimeoutInSeconds = 60)
        {
            if (vault is null || type is null)
                return null;

            if (type.RealObjectType)
            {
                var obj = vault.TryGetObject(type.ID, id, searchTimeoutInSeconds);
                return obj?.ID;
            }

            // When found, the returned ID equals the one passed in, so the result serves as an
            // existence check.
            var vli = vault.TryGetValueListItem(type.ID, id);
            return vli?.ID;
        }
    }
}
