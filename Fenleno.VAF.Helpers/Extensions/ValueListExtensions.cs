/*
 * Looks up value list items and objects by ID or name on a Vault, choosing objects for real object
 * types and value list items otherwise. The Get methods load every item of the value list and
 * return the first whose ID or Name matches, or null when none does. The TryGet wrappers return
 * null instead of letting an exception escape, and TryGetObjOrValueListItem reduces the found item
 * to its ID.
 */
namespace Fenleno.VAF.Helpers.Extensions
{
	using MFilesAPI;
	using System.Linq;

    public static class ValueListExtensions
    {
        public static int? TryGetObjOrValueListItem(this Vault vault, ObjType type, int objClassID, string name)
        {
            // RealObjectType decides the search: real object types go through TryGetObject with
            // the class and name, and other types treat type.ID as a value list ID.
            if (type.RealObjectType)
            {
                return vault.TryGetObject(type.ID, objClassID, name)?.ID;
            }
            else
            {
                return vault.TryGetValueListItem(type.ID, name)?.ID;
            }
        }

        public static int? TryGetObjOrValueListItem(this Vault vault, ObjType type, int id)
        {
            if (type.RealObjectType)
            {
                return vault.TryGetObject(type.ID, id)?.ID;
            }
            else
            {
                return vault.TryGetValueListItem(type.ID, id)?.ID;
            }
        }

        //EXTENDED: Tries get with the normal method, but returns null if not found
        public static global::MFilesAPI.ValueListItem TryGetValueListItem(this Vault vault, int valueListID, int item)
        {
            try
            {
                return vault.GetValueListItem(valueListID, item);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static global::MFilesAPI.ValueListItem GetValueListItem(this Vault vault, int valueListID, int item)
        {
            // Every call fetches the whole value list before searching it.
            var list = vault.ValueListItemOperations.GetValueListItems(valueListID);
            var items = list?.Cast<global::MFilesAPI.ValueListItem>();
            return items.FirstOrDefault(vli => vli.ID == item);
        }

        public static global::MFilesAPI.ValueListItem TryGetValueListItem(this Vault vault, int valueListID, string itemValue)
        {
            try
            {
                return vault.GetValueListItem(valueListID, itemValue);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static global::MFilesAPI.ValueListItem GetValueListItem(this Vault vault, int valueListID, string itemValue)
        {
            var list = vault.ValueListItemOperations.GetValueListItems(valueListID);
            var items = list?.Cast<global::MFilesAPI.ValueListItem>();
            // Names are matched by exact, case-sensitive string equality; with duplicate names the
            // first item in list order wins.
            return items.FirstOrDefault(vli => vli.Name == itemValue);
        }
    }
}
