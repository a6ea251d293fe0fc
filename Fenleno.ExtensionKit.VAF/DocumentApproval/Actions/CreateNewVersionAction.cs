/*
 * Archives the current state of a document before its major version is raised, then hands off to
 * the inherited restore-from-PDF step. The latest version is fetched, and a versions document
 * collection is created and linked through the configured lookup property if the object has none.
 * A snapshot object is created from selected properties and the files, and it is added to that
 * collection. The major version text is then incremented, configured properties are removed, and
 * the base action runs. The collection must exist before the snapshot can be added to it, and the
 * latest version is fetched again after the earlier saves.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    using System;
    using System.Linq;
    using MFiles.VAF.Common;
    using MFiles.VAF.Configuration;
    using MFilesAPI;
    using Newtonsoft.Json;
    using Fenleno.ExtensionKit.VAF.Common.Config;
    using Fenleno.ExtensionKit.VAF.DocumentApproval.Config;
    using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
    using Fenleno.ExtensionKit.VAF.DocumentApproval.Models;
    using Fenleno.ExtensionKit.VAF.Logging;
    using Fenleno.VAF.Helpers.Config;
    using Fenleno.VAF.Helpers.Extensions;

    public class CreateNewVersionAction : RestoreFromPdfAction
    {
        /// <summary>
        /// Supplies the increment part, the properties to remove, the properties to copy, extra
        /// snapshot values and the collection name rule.
        /// </summary>
        public NewVersionRuleConfig NewVersion { get; set; }
        /// <summary>
        /// Credentials for the admin login that reads each class's name property.
        /// </summary>
        public AdminConfig Admin { get; set; }

        public CreateNewVersionAction(NewVersionRuleConfig newVersion, Config.Configuration config, AdminConfig admin, Log log)
            : base(config, log)
        {
            this.NewVersion = newVersion ?? throw new ArgumentNullException(nameof(newVersion));
            this.Admin = admin ?? throw new ArgumentNullException(nameof(admin));
        }

        public override ObjVer ExecuteAction(ObjID objID, Vault vault)
        {
            // If the fetch fails, the action stops here and returns null, so no objects are
            // created.
            var objVerEx = objID.TryFetchLatestObjVer(vault);

            if (objVerEx == null)
            {
                this.Log.Warning("Error fetching lastet version for object {Obj}.", objID?.UniqueObjectID());
                return null;
            }

            // The property and class IDs come from the shared configuration, not from the
            // NewVersion rule.
            var aliases = this.Config.Actions.CreateNewVersion.VaultStructure;

            var collectionRef = objVerEx.GetDirectReference(aliases.VersionsProperty.ID);
            // No reference means the object has no collection yet, so one is created and linked.
            if (collectionRef == null)
            {
                this.Log.Verbose("Creating Versions collection for object {Obj}.", objID?.UniqueObjectID());
                var newVersionCollection = this.CreateVersionsObject(vault, objVerEx, aliases, this.Admin);
                // A newly created object is at version 1, so the collection can be referenced at
                // that version without fetching it.
                collectionRef = new ObjVerEx(
                    vault,
                    (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocumentCollection,
                    newVersionCollection,
                    1);
                this.Log.Verbose("Adding Versions collection reference to object {Obj}.", objID?.UniqueObjectID());
                // Fetched again so the lookup is added to, and saved on, the current latest
                // version and not the one read before the collection existed.
                objVerEx = objID.TryFetchLatestObjVer(vault);
                objVerEx.AddLookup(aliases.VersionsProperty, collectionRef.ObjVer);
                objVerEx.SaveProperties();
            }
            else
            {
                this.Log.Verbose("Version collection exists for object {Obj}.", objID?.UniqueObjectID());
            }

            this.Log.Verbose("Creating version snapshot object for object {Obj}.", objID?.UniqueObjectID());
            // The snapshot copies only the kept properties, so the versions lookup is copied only
            // if it is configured for copying.
            var newVersionObject = this.CreateSnapshotObject(vault, objVerEx, this.Admin);

            this.Log.Verbose("Adding version snapshot reference to object {Obj}.", objID?.UniqueObjectID());
            // Appends the snapshot's ID to the collection's member documents; existing members are
            // kept.
            collectionRef.AddLookup(MFBuiltInPropertyDef.MFBuiltInPropertyDefCollectionMemberDocuments, newVersionObject);
            collectionRef.SaveProperties();

            this.Log.Verbose("Updating Major Version for object {Obj}.", objID?.UniqueObjectID());
            // The saves above may have created newer versions, so the latest is fetched before it
            // is changed.
            objVerEx = objID.TryFetchLatestObjVer(vault);
            this.UpdateMajorVersion(objVerEx, aliases);
            this.Log.Information("Updated major version on object {Obj}.", objID?.UniqueObjectID());

            // The base action runs on the same object, and its result becomes this action's return
            // value.
            return base.ExecuteAction(objID, vault);
        }

        private void UpdateMajorVersion(ObjVerEx objVerEx, VaultStructure aliases)
        {
            // The text is parsed and incremented in place; all changes are held in memory until
            // the single save at the end.
            if (TryUpdateVersion(
                    objVerEx
                       .GetPropertyText(aliases.MajorVersionProperty.ID),
                    this.NewVersion.IncrementVersionNumber,
                    out Models.Version newVersion))
            {
                objVerEx.SetProperty(
                    aliases.MajorVersionProperty.ID,
                    MFDataType.MFDatatypeText,
                    newVersion.ToString());
            }
            else
            {
                // Even if the increment fails, the configured properties are still removed and
                // saved.
                this.Log.Warning("Unable to increment Major Version for object {Obj}.", objVerEx?.UniqueObjectID());
            }

            if (this.NewVersion.RemoveProperties != null)
            {
                foreach (var prop in this.NewVersion.RemoveProperties)
                {
                    // Properties the object lacks are skipped, so a removal list that does not
                    // match is harmless.
                    if (objVerEx.HasProperty(prop.ID))
                    {
                        this.Log.Verbose("Removng property {PropID} from object {Obj}.", prop?.ID, objVerEx?.UniqueObjectID());
                        objVerEx.RemoveProperty(prop.ID);
                    }
                }
            }

            objVerEx.SaveProperties();
        }

        private int CreateSnapshotObject(Vault vault, ObjVerEx objVerEx, AdminConfig admin)
        {
            var nameProperty = this.GetNamePropertyForClass(vault, admin, objVerEx.Class);
            // The set holds the configured copy IDs plus the name, class and single-file
            // properties, and duplicate IDs collapse into one entry. If the name lookup failed,
            // the 0 it returns is added as it is.
            var propsToKeep = new System.Collections.Generic.HashSet<int>(this.NewVersion.CopyPropertiesFromDoc?.Select(p => p.ID) ?? new System.Collections.Generic.List<int>())
            {
                nameProperty,
                (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass,
                (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject,
            };

            // Create Property Values
            var targetPropertyValues = objVerEx.Properties.Cast<PropertyValue>()
                .Where(p => propsToKeep.Contains(p.PropertyDef));
            var propertyValues = new PropertyValues();
            foreach (var t in targetPropertyValues)
            {
                this.Log.Verbose("Adding property {PropID} to snapshot for object {Obj}.", t.PropertyDef, objVerEx?.UniqueObjectID());
                // An index of -1 appends the value at the end of the collection.
                propertyValues.Add(-1, t);
            }

            // Extra values are built against the source object and appended after the copied ones,
            // without checking them against properties already added.
            if (this.NewVersion.AdditionalSnapshotProperties?.Any() == true)
            {
                // Additional static properties to set:
                foreach (var additionalProperty in PropertySetter.CreatePropertyValues(this.NewVersion.AdditionalSnapshotProperties, objVerEx))
                {
                    propertyValues.Add(-1, additionalProperty);
                }
            }

            // Gives the snapshot the same single-file flag as the source; the source's files are
            // converted to source files for the new object.
            var isSingleFile = objVerEx.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject).GetValue<bool>();

            // Returns the new object's ID; the snapshot has the source object's type.
            return vault.ObjectOperations.CreateNewObjectExQuick(
                objVerEx.Type,
                propertyValues,
                MFFileHelper.ObjectFilesToSourceFiles(vault, objVerEx),
                isSingleFile);
        }

        private int CreateVersionsObject(Vault vault, ObjVerEx source, VaultStructure aliases, AdminConfig admin)
        {
            // Get name property for collection object.
            var nameProperty = this.GetNamePropertyForClass(vault, admin, aliases.VersionsCollectionClass.ID);

            // Create Property Values
            var propertyValues = new PropertyValues();

            // Set name for property collection.
            if (this.NewVersion?.VersionsCollectionName?.Property?.ID != null)
            {
                try
                {
                    // A failure building the configured name is logged, and the method falls back
                    // to the source's name below.
                    propertyValues.Add(-1, this.NewVersion?.VersionsCollectionName?.CreatePropertyValue(source));
                }
                catch (Exception ex)
                {
                    this.Log.Warning(ex, "Unable to set name preoperty {PropID} for versions collection.", this.NewVersion?.VersionsCollectionName?.Property?.ID);
                }
            }

            // Runs when there is no name rule or the rule failed. It copies the source's value for
            // the collection class's name property.
            if (propertyValues.Count < 1)
            {
                propertyValues.Add(-1, source.GetProperty(nameProperty));
            }

            // Places the collection in the configured versions collection class.
            var typeProp = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
            typeProp.TypedValue.SetValue(MFDataType.MFDatatypeLookup, aliases.VersionsCollectionClass.ID);
            propertyValues.Add(-1, typeProp);

            return vault.ObjectOperations.CreateNewObjectExQuick(
                (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocumentCollection,
                propertyValues);
        }

        private int GetNamePropertyForClass(Vault vault, AdminConfig adminConfig, int classID)
        {
            var namePropertyDef = 0;

            try
            {
                // The class admin data needs an admin login, built from the stored credentials.
                namePropertyDef = vault
                    .LoginAsAdmin(adminConfig)
                    .ClassOperations
                    .GetObjectClassAdmin(classID)
                    .NamePropertyDef;
            }
            catch (Exception ex)
            {
                // A failure is logged and 0 is returned, so creation continues with property ID 0.
                this.Log.Warning(ex, "Unable to fetch name property for class {ClassID}.", classID);
            }

            return namePropertyDef;
        }

        private static bool TryUpdateVersion(string version, VersionPart incrementPart, out Models.Version newVersion)
        {
            // On a failed parse, false is returned and newVersion is left as the parse produced
            // it; on success it is incremented by the configured part.
            if (Models.Version.TryParse(version, out newVersion))
            {
                newVersion.Increment(incrementPart);
                return true;
            }

            return false;
        }
    }
}
