/*
 * Copies an object into a new snapshot object and files that snapshot in a collection linked from
 * the source through a configured reference property. Execute first finds the collection through
 * that reference or creates one, then creates the snapshot, adds its version to the collection's
 * member documents and saves the collection at once. Changes to the source are not saved here: the
 * configured properties to remove and, when the source has no linked collection yet, a new
 * reference to the collection travel back in a VersioningActionResult. Missing configuration
 * surfaces as an exception, while a null object yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.Versioning.Actions
{
    public class ObjectSnapshotAction : IVersioningAction
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly ObjectSnapshotActionConfig _config;

        /// <summary>
        /// Configuration.
        /// </summary>
        public ObjectSnapshotActionConfig Config => this._config;

        public ObjectSnapshotAction(ObjectSnapshotActionConfig config)
        {
            this._config = config;
        }


        /// <summary>
        /// Executes the action.
        /// </summary>
        public VersioningActionResult Execute(ObjVerEx obj)
        {
            if (obj == null)
                return null;

            // Starts with no changes; deletions and the collection reference are added below.
            VersioningActionResult r = new VersioningActionResult(null, null);

            var c = GetOrCreateCollection(obj);

            // Reached, for instance, when CollectionRef is not configured, since the lookup helper
            // then returns null.
            if (c == null)
                throw new Exception("Collection not found and not created.");

            _logger.Trace("Creating snapshot for object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

            var newSnapshot = this.CreateSnapshot(obj);

            if (newSnapshot == null)
                throw new Exception("Snapshot not created.");

            _logger.Trace("Adding snapshot to collection {Obj}, version {ObjVer}.", c?.TryGetObjIDString(), c.TryGetObjVerString());

            // The snapshot is added by its ObjVer, and the collection is saved right here, unlike
            // the source, whose changes are only returned.
            c?.AddLookup((MFIdentifier)MFBuiltInPropertyDef.MFBuiltInPropertyDefCollectionMemberDocuments, newSnapshot.ObjVer, false);

            c?.SaveProperties(null);


            // A null from the helper, meaning no source or no RemoveFromSource list, becomes an
            // empty sequence so the loop needs no check.
            IEnumerable<PropertyValue> propertiesToDelete = this.GetPropsToRemoveFromSource(obj) ?? new PropertyValue[0];

            foreach (var property in propertiesToDelete)
            {
                r.PropertyDeleted(property);
            }


            // The reference is written only when the source lacks a referenced collection, so an
            // existing reference is left unchanged.
            if (obj.HasProperty(this.Config?.SourceObject?.CollectionRef) == false
                || obj.GetDirectReference(this.Config?.SourceObject?.CollectionRef) == null)
            {
                // For a freshly created collection this is what links the source to it.
                r.PropertyModified(this.CreateCollectionRefProperty(c));
            }

            return r;
        }

        private ObjVerEx GetOrCreateCollection(ObjVerEx obj)
        {
            MFIdentifier propId = this.Config?.SourceObject?.CollectionRef;

            if (propId == null)
                return null;

            // An existing reference is reused, so repeated runs add snapshots to the same
            // collection.
            ObjVerEx c = obj?.GetDirectReference(propId);

            if (c == null)
            {
                _logger.Trace("Creating Versions collection for object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());

                c = this.CreateCollection(obj);
            }
            else
            {
                _logger.Trace("Version collection exists for object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }

            return c;
        }

        private ObjVerEx CreateCollection(ObjVerEx source)
        {
            if (this.Config?.SnapshotsCollection == null)
            {
                throw new Exception("Snapshot collection not configured.");
            }

            return this.Config.SnapshotsCollection.CreateObject(source, true);

        }

        private ObjVerEx CreateSnapshot(ObjVerEx source)
        {
            if (this.Config?.SnapshotObject == null)
            {
                throw new Exception("Snapshot collection not configured.");
            }

            return this.Config.SnapshotObject.CreateObject(source, true);
        }

        private PropertyValue CreateCollectionRefProperty(ObjVerEx collection, bool exactVersion = false)
        {
            var collectionRef = this.Config?.SourceObject?.CollectionRef;

            if (collectionRef == null)
                return null;

            // The property definition ID comes from CollectionRef; how the value is set depends on
            // the vault's data type for that definition.
            PropertyValue pv = new PropertyValue() { PropertyDef = (int)this.Config.SourceObject.CollectionRef };
            
            var mfDataType = collection?.Vault?.PropertyDefOperations?.GetPropertyDef((int)this.Config.SourceObject.CollectionRef)?.DataType;
            // A single lookup gets the collection itself; a multi-select lookup gets a list
            // holding only the collection. Any other data type matches no case, leaving pv with
            // only PropertyDef filled in.
            switch (mfDataType)
            {
                case MFDataType.MFDatatypeLookup:
                    // exactVersion is false from the only call in Execute and is passed to
                    // ToLookup unchanged.
                    pv.TypedValue?.SetValueToLookup(collection.ToLookup(exactVersion));
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // An index of -1 makes Add append the lookup at the end.
                    pv.TypedValue?.SetValueToMultiSelectLookup(new LookupsClass(){
                        { -1, collection.ToLookup(exactVersion) }
                    });
                    break;
            }
            return pv;
        }

        private IEnumerable<PropertyValue> GetPropsToRemoveFromSource(ObjVerEx source)
        {

            if (source == null)
                return null;

            if (this.Config?.SourceObject?.RemoveFromSource == null)
                return null;

            List<PropertyValue> properties = new List<PropertyValue>();

            foreach (var current in this.Config.SourceObject.RemoveFromSource)
            {
                if (current != null)
                {
                    // Only properties present on the source are listed, each with its current
                    // value; null entries in the configured list are skipped.
                    if (source.HasProperty(current.ID))
                        properties.Add(source.GetProperty(current));
                }
            }

            return properties;

        }
    }
}
