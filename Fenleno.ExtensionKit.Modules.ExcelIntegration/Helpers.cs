/*
 * Appends one batch of property values to the pending update list of each target object, creating
 * a list the first time an object is seen.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration
{

    public static class Helpers
    {
        public static void AddNewUpdates(
    this Dictionary<ObjVerEx, List<PropertyValue>> updates,
    List<ObjVerEx> targetObjects,
    List<PropertyValue> newUpdates)
        {
            if (updates == null || newUpdates == null)
                return;

            // A null target list is treated as empty, and null targets are skipped.
            foreach (var ovex in targetObjects ?? new List<ObjVerEx>())
            {
                if (ovex == null)
                    continue;

                if (!updates.ContainsKey(ovex))
                    updates.Add(ovex, new List<PropertyValue>());

                var list = updates[ovex];
                // An object already mapped to a null list receives no updates.
                if (list == null)
                    continue;

                list.AddRange(newUpdates);
            }
        }
    }
}
