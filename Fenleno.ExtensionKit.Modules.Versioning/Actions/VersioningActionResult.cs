/*
 * Collects the property values an action wants to set or remove on an object, keyed by property
 * definition id. A property is held in at most one of the two sets: recording it as modified drops
 * any pending deletion and vice versa, so the last call for a given definition wins.
 */
using MFilesAPI;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.Versioning.Actions
{
    public class VersioningActionResult
    {
        private readonly Dictionary<int, PropertyValue> modifiedProperties = new Dictionary<int, PropertyValue>();
        public IEnumerable<PropertyValue> ModifiedProperties => this.modifiedProperties?.Values;

        private readonly Dictionary<int, PropertyValue> deletedProperties = new Dictionary<int, PropertyValue>();
        public IEnumerable<PropertyValue> DeletedProperties => this.deletedProperties?.Values;

        /// <summary>
        /// Modified values are applied before deleted ones, so a definition present in both lists
        /// ends up only in DeletedProperties.
        /// </summary>
        public VersioningActionResult(IEnumerable<PropertyValue> modifiedProperties = null, IEnumerable<PropertyValue> deletedProperties = null)
        {
            foreach (var modifiedProperty in modifiedProperties ?? new PropertyValue[0])
                PropertyModified(modifiedProperty);
            foreach (var deletedProperty in deletedProperties ?? new PropertyValue[0])
                PropertyDeleted(deletedProperty);
        }

        public void PropertyModified(PropertyValue pv)
        {
            if (pv is null)
                return;

            if (this.deletedProperties != null && this.deletedProperties.ContainsKey(pv.PropertyDef))
            {
                this.deletedProperties.Remove(pv.PropertyDef);
            }

            if (this.modifiedProperties != null)
            {
                // Indexer assignment replaces an earlier value for the same definition instead of
                // throwing on a duplicate key.
                this.modifiedProperties[pv.PropertyDef] = pv;
            }
        }

        public void PropertyDeleted(PropertyValue pv)
        {
            if (pv is null)
                return;

            if (this.modifiedProperties != null && this.modifiedProperties.ContainsKey(pv.PropertyDef))
            {
                this.modifiedProperties.Remove(pv.PropertyDef);
            }

            if (this.deletedProperties != null)
            {
                this.deletedProperties[pv.PropertyDef] = pv;
            }
        }
    }
}
