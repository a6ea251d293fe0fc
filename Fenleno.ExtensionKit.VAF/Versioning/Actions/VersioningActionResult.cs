/*
 * Accumulates property changes for a versioning action, keeping at most one pending change per
 * PropertyDef: a property is either modified or deleted, never both, and the most recent call
 * wins.
 */
using MFilesAPI;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public class VersioningActionResult
    {
        private readonly Dictionary<int, PropertyValue> modified = new Dictionary<int, PropertyValue>();

        public IEnumerable<PropertyValue> ModifiedProperties => modified?.Values;

        private readonly Dictionary<int, PropertyValue> deleted = new Dictionary<int, PropertyValue>();

        public IEnumerable<PropertyValue> DeletedProperties => deleted?.Values;

        /// <summary>
        /// Modifications are applied first and deletions second, so a PropertyDef given in both
        /// lists ends up as deleted.
        /// </summary>
        public VersioningActionResult(IEnumerable<PropertyValue> modifiedProperties = null,
                                      IEnumerable<PropertyValue> deletedProperties = null)
        {
            foreach (var pv in (modifiedProperties ?? new PropertyValue[0]))
            {
                PropertyModified(pv);
            }

            foreach (var pv in (deletedProperties ?? new PropertyValue[0]))
            {
                PropertyDeleted(pv);
            }
        }

        /// <summary>
        /// Replaces any earlier modification of the same PropertyDef and cancels a pending delete.
        /// For example, deleting PropertyDef 100 and then modifying it leaves only the
        /// modification. Null values are ignored.
        /// </summary>
        public void PropertyModified(PropertyValue pv)
        {
            if (pv == null)
                return;

            //If there is delete with the same PropertyDef, then remove the delete.
            if (deleted != null
                && deleted.ContainsKey(pv.PropertyDef))
            {
                deleted.Remove(pv.PropertyDef);
            }

            if (modified != null)
                modified[pv.PropertyDef] = pv;

        }

        public void PropertyDeleted(PropertyValue pv)
        {
            if (pv == null)
                return;

            //If there is modification with the same PropertyDef, then remove the modification.
            if (modified != null
                && modified.ContainsKey(pv.PropertyDef))
            {
                modified.Remove(pv.PropertyDef);
            }

            if (deleted != null)
                deleted[pv.PropertyDef] = pv;

        }

    }
}
