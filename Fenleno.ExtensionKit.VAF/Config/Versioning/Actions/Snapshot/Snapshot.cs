/*
 * Holds the configuration for a snapshot action. ObjectSnapshotActionConfig groups settings for
 * the snapshots collection, the snapshot object and the source object, and each is serialized
 * through DataContract and edited in the JSON configuration editor. SnapshotsCollection replaces
 * the object-creation step of ObjectSetter so that a new vault object is created from the built
 * property values and returned as its first version. SnapshotObject keeps Type and Class
 * serialized but hides them in the editor. SourceObject names a property on the source that refers
 * to the collection and a list of properties to remove from the source.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.Snapshot
{
    using MFiles.VAF.Common;
    using MFiles.VAF.Configuration;
    using MFilesAPI;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Fenleno.ExtensionKit.VAF.Config.Common;

    [DataContract]
    public class SnapshotsCollection : ObjectSetter
    {
        /// <summary>
        /// Creates the object in one call from the prepared property values, then wraps the
        /// returned ID as an ObjVerEx so the caller gets a loaded object rather than a bare ID.
        /// </summary>
        protected override ObjVerEx CreateObject(ObjVerEx source, MFPropertyValuesBuilder props)
        {
            // A configured Type takes precedence over the source's type. For example, with Type
            // null and the source of type 101, objType is 101, and the source's type is converted
            // to MFIdentifier only to read its ID.
            int objType = (this.Type ?? (MFIdentifier)source.Type).ID;
            int id = source.Vault.ObjectOperations.CreateNewObjectExQuick(objType, props.Values);
            // Version 1 is fixed because the object has just been created, so no other version can
            // exist yet.
            ObjVerEx newObject = new ObjVerEx(source.Vault, objType, id, 1);
            // Reloads the object's data from the vault before it is returned, so the wrapper does
            // not hold only the type, ID and version.
            newObject.Refresh();

            return newObject;
        }
    }

    [DataContract]
    public class SnapshotObject : ObjectSetter
    {
        /// <summary>
        /// Backing fields for the overridden Type and Class; they stay null until configuration or
        /// code sets them.
        /// </summary>
        private MFIdentifier mType;
        private MFIdentifier mClass;

        /// <summary>
        /// Overrides the base member with Hidden = true and AllowEmpty, so the value is still
        /// stored at Order 0 but is not shown to the editor user and may be left empty.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(Type))]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Hidden = true,
            Label = "Object type",
            IsRequired = false,
            HelpText = "Object type.")]
        public override MFIdentifier Type
        {
            get
            {
                return this.mType;
            }

            set
            {
                this.mType = value;
            }
        }

        [DataMember(Order = 1, Name = nameof(Class))]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Hidden = true,
            Label = "Class",
            IsRequired = false,
            HelpText = "Object class.")]
        public override MFIdentifier Class
        {
            get
            {
                return this.mClass;
            }

            set
            {
                this.mClass = value;
            }
        }
    }

    [DataContract]
    public class SourceObject
    {
        private MFIdentifier collectionRefProp;
        private List<MFIdentifier> removeProperties;

        /// <summary>
        /// Stored under the JSON key "CollectionRefProp" rather than the property name, so renaming
        /// the C# property leaves saved configurations readable, while changing Name would not.
        /// </summary>
        [DataMember(Order = 3, Name = "CollectionRefProp")]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(Label = "Collection reference property",
            IsRequired = false,
            HelpText = "Property on source that will reference snapshots collection.")]
        public MFIdentifier CollectionRef
        {
            get
            {
                return this.collectionRefProp;
            }

            set
            {
                this.collectionRefProp = value;
            }
        }

        /// <summary>
        /// Stored as "RemoveProperties". The backing field has no initializer, so the list is null
        /// until configured and readers must allow for that.
        /// </summary>
        [DataMember(Order = 4, Name = "RemoveProperties", IsRequired = false)]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(ChildName = "Property",
            IsRequired = false,
            Label = "Remove properties",
            HelpText = "Properties to remove from source.")]
        public List<MFIdentifier> RemoveFromSource
        {
            get
            {
                return this.removeProperties;
            }

            set
            {
                this.removeProperties = value;
            }
        }
    }

    [DataContract]
    public class ObjectSnapshotActionConfig
    {
        private SnapshotsCollection snapCollection;
        private SnapshotObject snapObject;
        private SourceObject source;

        /// <summary>
        /// Required in the editor and stored first; the JSON key matches the type name through
        /// nameof.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SnapshotsCollection))]
        [JsonConfEditor(Label = "Snapshot collection",
            IsRequired = true,
            HelpText = "Snapshots collection settings.")]
        public SnapshotsCollection SnapshotsCollection
        {
            get
            {
                return this.snapCollection;
            }

            set
            {
                this.snapCollection = value;
            }
        }

        [DataMember(Order = 2, Name = nameof(SnapshotObject))]
        [JsonConfEditor(Label = "Snapshot object",
            IsRequired = true,
            HelpText = "Snapshot object settings.")]
        public SnapshotObject SnapshotObject
        {
            get
            {
                return this.snapObject;
            }

            set
            {
                this.snapObject = value;
            }
        }

        /// <summary>
        /// Optional, so this property may be null after deserialization when no source settings
        /// were entered.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(SourceObject))]
        [JsonConfEditor(Label = "Source object",
            IsRequired = false,
            HelpText = "Source object settings.")]
        public SourceObject SourceObject
        {
            get
            {
                return this.source;
            }

            set
            {
                this.source = value;
            }
        }
    }
}
