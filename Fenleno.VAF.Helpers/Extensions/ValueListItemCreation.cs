/*
 * Finds value list items by name and creates any that are missing, as extension methods on an
 * M-Files Vault. The plural method splits a title string and passes each part to
 * GetOrCreateValueListItem. That method trims the name, looks for an exact match through
 * ValueListItemFetch.GetValueListItem, and calls CreateValueListItem only when no match is found.
 */
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class ValueListItemCreation
    {
        public static IEnumerable<ValueListItem> GetOrCreateValueListItems(this Vault vault, string titles, int valueListId, int ownerItemId = -1, int parentItemId = -1, string valueListItemSeparator = ";")
        {
            List<ValueListItem> items = new List<ValueListItem>();

            // RemoveEmptyEntries drops empty parts but keeps surrounding spaces, which are trimmed
            // per item later: "Red; Blue;;Green" gives "Red", " Blue" and "Green". A null titles
            // string gives an empty list.
            foreach (var item in (titles?.Split(new string[] { valueListItemSeparator }, StringSplitOptions.RemoveEmptyEntries)) ?? new string[] { })
            {
                ValueListItem newItem = GetOrCreateValueListItem(vault, item, valueListId, ownerItemId, parentItemId);
                if (newItem != null)
                {
                    items.Add(newItem);
                }
            }

            return items;
        }

        public static ValueListItem GetOrCreateValueListItem(this Vault vault, string name, int valueListId, int ownerItemId = -1, int parentItemId = -1)
        {
            name = name?.Trim();

            var valueItem = ValueListItemFetch.GetValueListItem(vault, valueListId, name);
            if (valueItem != null)
            {
                return valueItem;
            }

            return vault.CreateValueListItem(name, valueListId, ownerItemId, parentItemId);
        }

        public static ValueListItem CreateValueListItem(this Vault vault, string name, int valueListId, int ownerItemId = -1, int parentItemId = -1)
        {
            name = name?.Trim();

            ValueListItemClass vli = new ValueListItemClass();
            vli.Name = name;

            // Negative ids, including the default -1, leave the owner or parent unset.
            if (ownerItemId >= 0)
            {
                vli.HasOwner = true;
                vli.OwnerID = ownerItemId;
            }

            if (parentItemId >= 0)
            {
                vli.HasParent = true;
                vli.ParentID = parentItemId;
            }

            // A null vault or operations object returns null, which the plural method skips.
            return vault?.ValueListItemOperations?.AddValueListItem(valueListId, vli, false);
        }
    }
}
