/*
 * Takes a versioning snapshot of an object. It first finds the collection that the source
 * references through the configured CollectionRef property, or creates one from the configured
 * collection template. It then creates a snapshot object from the configured snapshot template and
 * saves it as a member of that collection. The source object is not saved here. Instead, Execute
 * returns a VersioningActionResult that lists the configured properties to delete from the source
 * and, if the source has no collection reference yet, the reference to set.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.MFiles;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.Snapshot;
using Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes;
using MFiles.VAF.Configuration;
using static Fenleno.VAF.Helpers.Extensions.ObjectExtensions;
using Serilog;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public class ObjectSnapshotAction : IVersioningAction
    {

        private readonly ObjectSnapshotActionConfig config;

        public ObjectSnapshotActionConfig Config { get { return config; } }

        public ObjectSnapshotAction(ObjectSnapshotActionConfig config)
            => this.config = config;

        /// <summary>
        /// Returns null for a null object. Otherwise it throws when the collection or the snapshot
        /// cannot be obtained, so a returned result means the snapshot was added to the collection
        /// and saved.
        /// </summary>
        public VersioningActionResult Execute(ObjVerEx obj)
        {
            if (obj == null)
                return null;

            VersioningActionResult vaResult = new VersioningActionResult();

            var versions = GetOrCreateCollection(obj);

            if (versions == null)
            {
                throw new Exception("Collection not found and not created.");
            }

            Log.Verbose("Creating snapshot for object {obj}.", obj.UniqueObjectID());

            var snapshot = CreateSnapshot(obj);

            if (snapshot == null)
            {
                throw new Exception("Snapshot not created.");
            }

            Log.Verbose("Adding snapshot to collection {obj}.", versions?.UniqueObjectID());

            // The snapshot's ObjVer is appended to the collection's member documents, and
            // SaveProperties writes that change to the vault; versions cannot be null here because
            // of the earlier check.
            versions?.AddLookup(MFBuiltInPropertyDef.MFBuiltInPropertyDefCollectionMemberDocuments, snapshot.ObjVer);
            versions?.SaveProperties(null);

            var propsToRemove = GetPropsToRemoveFromSource(obj);

            if (propsToRemove == null)
                propsToRemove = new PropertyValue[0];

            foreach (var prop in propsToRemove)
            {
                vaResult.PropertyDeleted(prop);
            }

            // The reference back to the collection is only reported when the source does not
            // already carry a referenced collection, so an existing reference is never overwritten.
            if (obj.HasProperty(Config?.SourceObject?.CollectionRef) == false
                || obj.GetDirectReference(Config?.SourceObject?.CollectionRef) == null)
            {
                vaResult.PropertyModified(CreateCollectionRefProperty(versions));
            }

            return vaResult;
        }

        /// <summary>
        /// Returns null when no CollectionRef is configured, and Execute turns that into an
        /// exception. Otherwise it returns the object the source directly references through that
        /// property, or a newly created collection when the reference is empty.
        /// </summary>
        private ObjVerEx GetOrCreateCollection(ObjVerEx obj)
        {

            MFIdentifier collectionRef = Config?.SourceObject?.CollectionRef;

            if (collectionRef == null)
                return null;

            var versions = obj?.GetDirectReference(collectionRef);

            if (versions == null)
            {
                Log.Verbose("Creating Versions collection for object {obj}.", obj?.UniqueObjectID());
                versions = CreateCollection(obj);
            }
            else
            {
                Log.Verbose("Version collection exists for object {obj}.", obj.UniqueObjectID());
            }

            return versions;

        }

        private ObjVerEx CreateCollection(ObjVerEx source)
        {

            if (Config?.SnapshotsCollection == null)
            {
                throw new Exception("Snapshot collection not configured.");
            }

            return Config
                   .SnapshotsCollection
                   .CreateObject(source);
        }

        private ObjVerEx CreateSnapshot(ObjVerEx source)
        {

            if (Config?.SnapshotObject == null)
            {
                throw new Exception("Snapshot collection not configured.");
            }

            return Config
                    .SnapshotObject
                    .CreateObject(source)
                    ;

        }

        /// <summary>
        /// Builds the value that points the source at the collection, shaped by the property's data
        /// type in the vault: a single lookup for a lookup property, or a one-item Lookups for a
        /// multi-select one. For any other type, or when the definition cannot be read, it returns
        /// a PropertyValue with only its PropertyDef set. It returns null when no CollectionRef is
        /// configured.
        /// </summary>
        private PropertyValue CreateCollectionRefProperty(ObjVerEx collection, bool exactVersion = false)
        {

            if (Config?.SourceObject?.CollectionRef == null)
            {
                return null;
            }

            var property = new PropertyValue()
            {
                PropertyDef = (int)Config.SourceObject.CollectionRef,
            };

            MFDataType? type = collection?.Vault?.PropertyDefOperations?.GetPropertyDef((int)Config.SourceObject.CollectionRef)?.DataType;

            if (type == MFDataType.MFDatatypeLookup)
            {
                property.TypedValue?.SetValueToLookup(collection.ToLookup(exactVersion));
            }
            else if (type == MFDataType.MFDatatypeMultiSelectLookup)
            {
                property.TypedValue?.SetValueToMultiSelectLookup(new Lookups { { -1, collection.ToLookup(exactVersion) } });
            }

            return property;
        }

        /// <summary>
        /// Collects the current values of the configured RemoveFromSource properties that the
        /// source actually has, skipping null entries, so that Execute can report each one as
        /// deleted. It returns null when there is no source or no list, and Execute treats that as
        /// empty.
        /// </summary>
        private IEnumerable<PropertyValue> GetPropsToRemoveFromSource(ObjVerEx source)
        {
            if (source == null || Config?.SourceObject?.RemoveFromSource == null)
            {
                return null;
            }

            var list = new List<PropertyValue>();

            foreach (var prop in Config.SourceObject.RemoveFromSource)
            {
                if (prop != null)
                {
                    if (source.HasProperty(prop.ID))
                    {
                        list.Add(source.GetProperty(prop));
                    }
                }
            }

            return list;
        }

    }
}
