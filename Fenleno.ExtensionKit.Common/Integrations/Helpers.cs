using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Integrations
{
    public static class Helpers
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Method that is used for searching of objects that are currently in updates dictionary.
        /// If found, PropertyValues are appended to the existing values, otherwise new entry is created.
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="targetObjects"></param>
        /// <param name="newUpdates"></param>
        public static void AddNewUpdates(this Dictionary<ObjVerEx, List<PropertyValue>> updates, List<ObjVerEx> targetObjects, List<PropertyValue> newUpdates)
        {
            // A null dictionary or null update list makes the call do nothing. A null target list
            // is treated as empty.
            if (updates == null || newUpdates == null) return;

            var objectList = targetObjects ?? new List<ObjVerEx>();

            foreach (var obj in objectList)
            {
                // Null targets are skipped so they never become dictionary keys.
                if (obj == null) continue;

                // Each new object gets an empty list first, so the append below is the same for
                // new and existing entries.
                if (!updates.ContainsKey(obj))
                {
                    updates.Add(obj, new List<PropertyValue>());
                    log.Trace("Object {ObjVerStr} will be updated in M-files.", obj.TryGetObjIDString());
                }

                var values = updates[obj];
                // An existing entry may hold a null list; such objects are left as they are rather
                // than given a new list.
                if (values == null) continue;

                // The same PropertyValue instances are appended to every target. For 2 targets and
                // 3 values, each target's list grows by 3.
                values.AddRange(newUpdates);
            }
        }

        /// <summary>
        /// A simple method that expands updates dictionary by provided newUpdates dictionary.
        /// This is used as a range action on updates dictionary.
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="newUpdates"></param>
        public static void AddNewUpdatesFromRangeAction(this Dictionary<ObjVerEx, List<PropertyValue>> updates, Dictionary<ObjVerEx, List<PropertyValue>> newUpdates)
        {
            // Entries already in updates win: a key present in both dictionaries keeps its
            // existing list, and the new list is ignored.
            if (updates == null || newUpdates == null) return;

            foreach (var newUpdate in newUpdates)
            {
                if (newUpdate.Key == null || updates.ContainsKey(newUpdate.Key)) continue;

                updates.Add(newUpdate.Key, newUpdate.Value);
                log.Trace("Object {ObjVerStr} will be updated in M-files.", newUpdate.Key.TryGetObjIDString());
            }
        }

        /// <summary>
        /// A simple method that adds new objects into list if they are not already in it.
        /// </summary>
        /// <param name="objectsForCreation"></param>
        /// <param name="newObjects"></param>
        public static void AddNewObjectsForCreation(this List<VaultModifications.ObjectForCreation> objectsForCreation, List<VaultModifications.ObjectForCreation> newObjects)
        {
            if (objectsForCreation == null || newObjects == null) return;

            foreach (var objectForCreation in newObjects)
            {
                // Contains uses the type's equality, so the same entry given twice is added only
                // once. Null entries are dropped.
                if (objectForCreation == null || objectsForCreation.Contains(objectForCreation)) continue;

                objectsForCreation.Add(objectForCreation);
            }
        }
    }
}
