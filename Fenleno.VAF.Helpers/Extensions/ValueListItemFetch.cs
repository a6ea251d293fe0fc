/*
 * Looks up value list items in an M-Files Vault by name or id, and through
 * TryGetObjOrValueListItem also objects. The Get methods load the whole list and return the first
 * match or null. The Try wrappers turn any exception into null. The ObjOrValueListItem methods
 * choose between object and value list lookup and return only the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class ValueListItemFetch
    {
        public static IEnumerable<global::MFilesAPI.ValueListItem> GetValueListItems(this Vault vault, string titles, int valueListId)
        {
            List<global::MFilesAPI.ValueListItem> items = new List<global::MFilesAPI.ValueListItem>();

            // Parts are neither trimmed nor filtered, so " Blue" does not match an item named
            // "Blue"; unmatched parts are left out.
            foreach (var item in titles?.Split(';') ?? new string[] { })
            {
                global::MFilesAPI.ValueListItem vli = vault.GetValueListItem(valueListId, item);
                if (vli != null)
                {
                    items.Add(vli);
                }
            }

            return items;
        }

        public static global::MFilesAPI.ValueListItem TryGetValueListItem(this Vault vault, int valueListID, int itemID)
        {
            try
            {
                // Any exception becomes null, so a failure looks the same as no match.
                return vault.GetValueListItem(valueListID, itemID);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static global::MFilesAPI.ValueListItem GetValueListItem(this Vault vault, int valueListID, int itemID)
        {
            // The entire list is fetched on each call and scanned in order; a null anywhere in the
            // chain gives null.
            var items = vault?.ValueListItemOperations?.GetValueListItems(valueListID, true)?.Cast<global::MFilesAPI.ValueListItem>();
            return items?.FirstOrDefault(vli => vli?.ID == itemID);
        }

        public static global::MFilesAPI.ValueListItem TryGetValueListItem(this Vault vault, int valueListID, string itemValue)
        {
            try
            {
                return vault.GetValueListItem(valueListID, itemValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static global::MFilesAPI.ValueListItem GetValueListItem(this Vault vault, int valueListID, string itemValue)
        {
            var items = vault?.ValueListItemOperations?.GetValueListItems(valueListID, true)?.Cast<global::MFilesAPI.ValueListItem>();
            // Names are compared exactly and case-sensitively; with duplicate names the first one
            // wins.
            return items?.FirstOrDefault(vli => vli?.Name == itemValue);
        }

        public static int? TryGetObjOrValueListItem(this Vault vault, ObjType type, int objClassID, string name)
        {
            if (vault == null || type == null)
            {
                return null;
            }

            // Real object types use the object lookup; other types use the value list whose id
            // equals the type id.
            if (type.RealObjectType)
            {
                return vault.TryGetObject(type.ID, objClassID, name, 60)?.ID;
            }
            else
            {
                return vault.TryGetValueListItem(type.ID, name)?.ID;
            }
        }

        public static int? TryGetObjOrValueListItem(this Vault vault, ObjType type, int id)
        {
            if (vault == null || type == null)
            {
                return null;
            }

            if (type.RealObjectType)
            {
                return vault.TryGetObject(type.ID, id, 60)?.ID;
            }
            else
            {
                return vault.TryGetValueListItem(type.ID, id)?.ID;
            }
        }
    }
}
