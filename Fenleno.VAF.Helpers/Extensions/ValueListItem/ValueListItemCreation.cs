/*
 * Extension methods on an M-Files Vault that return the value list item with a given name,
 * creating it when none exists. The string overload splits its input and hands the parts to the
 * enumerable overload. That overload calls GetOrCreateValueListItem once per title.
 * GetOrCreateValueListItem trims the name, looks it up through GetValueListItem from
 * ValueListItemFetch, and falls back to CreateValueListItem, which adds a new item through
 * ValueListItemOperations. TryGetOrCreateValueListItem wraps the same call.
 */
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions.ValueListItem
{
    public static class ValueListItemCreation
    {
        /// <summary>
        /// Uses GetOrCreateValueListItem(s), but has no extra features.
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="titles"></param>
        /// <param name="valueListId"></param>
        /// <param name="ownerItemId"></param>
        /// <param name="parentItemId"></param>
        /// <returns></returns>
        public static IEnumerable<MFilesAPI.ValueListItem?> GetOrCreateValueListItems(
            this Vault vault,
            IEnumerable<string?>? titles,
            int valueListId,
            int ownerItemId = -1,
            int parentItemId = -1,
            bool caseSensitive = false)
        {
            // Only non-null items are added, so the result can be shorter than the input and
            // positions need not line up with titles.
            var result = new List<MFilesAPI.ValueListItem?>();
            // A null sequence is treated as empty and yields an empty list.
            foreach (var title in titles ?? new string[0])
            {
                // Each title triggers its own full lookup and, when there is no match, its own
                // creation.
                var vli = vault.GetOrCreateValueListItem(title, valueListId, ownerItemId, parentItemId,
                    caseSensitive);
                if (vli is not null) result.Add(vli);
            }

            return result;
        }

        /// <summary>
        /// Uses GetOrCreateValueListItem(s), but has no extra features.
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="titles"></param>
        /// <param name="valueListId"></param>
        /// <param name="ownerItemId"></param>
        /// <param name="parentItemId"></param>
        /// <param name="valueListItemSeparator"></param>
        /// <returns></returns>
        public static IEnumerable<MFilesAPI.ValueListItem?> GetOrCreateValueListItems(
            this Vault vault,
            string? titles,
            int valueListId,
            int ownerItemId = -1,
            int parentItemId = -1,
            string valueListItemSeparator = ";",
            bool caseSensitive = false)
        {
            // RemoveEmptyEntries drops empty parts, so "a;;b;" with ";" gives "a" and "b".
            // Whitespace-only parts such as " " are kept.
            var titleArray = titles?.Split(new[] { valueListItemSeparator },
                StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

            return vault.GetOrCreateValueListItems(titleArray, valueListId, ownerItemId, parentItemId, caseSensitive);
        }

        /// <summary>
        /// Returns null if any exception occurs.
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="name"></param>
        /// <param name="valueListId"></param>
        /// <param name="ownerItemId"></param>
        /// <param name="parentItemId"></param>
        /// <returns></returns>
        public static MFilesAPI.ValueListItem? TryGetOrCreateValueListItem(this Vault vault,
            string name,
            int valueListId,
            int ownerItemId = -1,
            int parentItemId = -1,
            bool caseSensitive = false)
        {
            // Any exception from lookup or creation becomes null, so callers cannot tell a server
            // error from a missing vault.
            try
            {
                return vault.GetOrCreateValueListItem(name, valueListId, ownerItemId, parentItemId, caseSensitive);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static MFilesAPI.ValueListItem GetOrCreateValueListItem(
            this Vault vault,
            string name,
            int valueListId,
            int ownerItemId = -1,
            int parentItemId = -1,
            bool caseSensitive = false)
        {
            // Only trailing whitespace is removed, so a leading space stays part of the name for
            // both the lookup and the created item.
            name = name?.TrimEnd();
            // The lookup ignores owner and parent, so an existing item with the same name is
            // returned even if its owner or parent differs.
            var valueListItem = vault.GetValueListItem(valueListId, name, caseSensitive);
            if (valueListItem is not null)
                return valueListItem;

            // Owner and parent are applied only when a new item is created here.
            return vault.CreateValueListItem(name, valueListId, ownerItemId, parentItemId);
            
        }

        public static MFilesAPI.ValueListItem? CreateValueListItem(this Vault vault,
            string name,
            int valueListId,
            int ownerItemId = -1,
            int parentItemId = -1)
        {
            // The name is trimmed again because this method can be called directly, without going
            // through GetOrCreateValueListItem.
            name = name?.TrimEnd();
            var item = new ValueListItemClass();
            item.Name = name;
            // Negative IDs, including the default -1, mean no owner. Zero counts as a real ID: 0
            // sets HasOwner with OwnerID 0.
            if (!(ownerItemId < 0))
            {
                item.HasOwner = true;
                item.OwnerID = ownerItemId;
            }

            // The same negative-means-none rule applies to the parent.
            if (!(parentItemId < 0))
            {
                item.HasParent = true;
                item.ParentID = parentItemId;
            }


            // If the vault or its operations object is null, this returns null without adding
            // anything.
            return vault?.ValueListItemOperations?.AddValueListItem(valueListId, item);
        }
    }
}
