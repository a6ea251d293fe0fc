/*
 * Saves each configuration backup as a new vault object and deletes such objects once they are
 * older than the retention period. Save needs both an object type and a class: it builds class,
 * title and optional user properties, creates the object, then adds the configuration as a UTF-8
 * text file inside a required check-out window. Cleanup searches for non-deleted objects of the
 * configured class and deletes those whose Created date is before today minus the retention days,
 * trying each deletion on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters
{
    public class VaultBackupExporter : ConfigurationBackupExporterBase
    {
        private readonly VaultSettings _settings;
        private readonly Vault _vault;

        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public VaultBackupExporter(VaultSettings settings, Vault vault) : base(vault)
        {
            _settings = settings;
            _vault = vault;
        }

        /// <summary>
        /// A missing type or class, or any error while creating the object or adding the file, is
        /// logged and the method returns without throwing.
        /// </summary>
        public override void Save(ConfigurationMetadata metadata, string configuration)
        {
            Log.Debug($"Creating configuration backup object {metadata.ExportGuid} in vault...");

            if (_settings?.ObjType == null || _settings?.Class == null)
            {
                Log.Warn($"Error exporting configuration backup {metadata.ExportGuid} to vault. " +
                    "Configuration backup object type or class are not configured.");

                return;
            }

            try
            {
                var properties = SetProperties(_settings, _vault, metadata);

                var result = _vault.ObjectOperations.CreateNewObjectEx(
                    _settings.ObjType.ID,
                    properties);

                var objver = new ObjVerEx(_vault, result.ObjVer);

                // The state returned here is handed back to EndRequireCheckedOut after the files
                // are added; if AddFile throws, the catch below logs and the end call is not
                // reached.
                var requiredCheckout = objver.StartRequireCheckedOut();

                foreach (var objectFileToAdd in GetFilesToAdd(metadata, configuration))
                {
                    objver.Vault.ObjectFileOperations.AddFile(objver.ObjVer, objver.Vault, objectFileToAdd.Title, objectFileToAdd.Extension, objectFileToAdd.File);
                }

                objver.EndRequireCheckedOut(requiredCheckout);

                Log.Info($"New configuration backup object {metadata.ExportGuid} saved to vault by user {metadata.User.FullName}.");
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Error creating configuration backup object {metadata.ExportGuid} in vault.");
            }
        }

        /// <summary>
        /// Returns one file: the configuration string encoded as UTF-8 in a memory stream, titled
        /// with this backup's metadata key (metadata_ followed by the ExportGuid) and given a txt
        /// extension.
        /// </summary>
        private static List<ObjectFileToAdd> GetFilesToAdd(ConfigurationMetadata metadata, string configuration)
        {
            var fileToAdd = new List<ObjectFileToAdd>();

            // Add configuration as a file
            var confFile = new ObjectFileToAdd(
                new MemoryStream(System.Text.Encoding.UTF8.GetBytes(configuration)),
                MetadataKey(metadata),
                "txt");

            fileToAdd.Add(confFile);

            return fileToAdd;
        }

        /// <summary>
        /// Builds up to three properties: the class as a lookup to Class.ID when set, a title of
        /// "Extension Kit configuration" followed by the ExportGuid, and the user property when
        /// MFUser is set.
        /// </summary>
        private PropertyValues SetProperties(VaultSettings settings, Vault vault, ConfigurationMetadata metadata)
        {
            var props = new PropertyValues();

            // Set class if defined
            if (settings.Class != null)
            {
                var classValue = new TypedValue();
                classValue.SetValue(MFDataType.MFDatatypeLookup, settings.Class?.ID);
                var classProp = new PropertyValue()
                {
                    PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass,
                    Value = classValue
                };
                props.Add(-1, classProp);
            }

            // Set title
            var title = new TypedValue();
            title.SetValue(MFDataType.MFDatatypeText, $"Extension Kit configuration {metadata.ExportGuid}");
            var titleValue = new PropertyValue()
            {
                PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle,
                Value = title
            };

            props.Add(-1, titleValue);

            // Set user if defined
            if (settings.MFUser != null)
            {
                var userValue = new TypedValue();
                // The property definition is fetched so the value is written with its own data
                // type; the value is the numeric user ID from the metadata.
                var userPropDef = vault.PropertyDefOperations.GetPropertyDef((int)settings.MFUser);
                userValue.SetValue(userPropDef.DataType, metadata.User.UserId);
                var userProp = new PropertyValue()
                {
                    PropertyDef = userPropDef.ID,
                    Value = userValue
                };
                props.Add(-1, userProp);
            }

            return props;
        }

        public override void Cleanup()
        {
            // Handle backup files deletion based on age.
            if (_settings == null ||
                _settings.ObjType == null ||
                _settings.Class == null ||
                _settings.BackupFileRetention == 0)
            {
                return;
            }

            // Each deletion has its own try block, so an object that cannot be deleted is logged
            // and the rest are still attempted.
            foreach (var objectToDelete in TryGetObjsToDelete())
            {
                try
                {
                    objectToDelete?.Delete();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, $"Error deleting old configuration backup object {objectToDelete?.ID}.");
                }
            }
        }

        /// <summary>
        /// Errors while building the search are logged and become an empty list, so Cleanup then
        /// deletes nothing.
        /// </summary>
        private IEnumerable<ObjVerEx> TryGetObjsToDelete()
        {
            try
            {
                return GetObjsToDelete();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error getting configuration backup objects to delete.");
                return new List<ObjVerEx>();
            }
        }

        private IEnumerable<ObjVerEx> GetObjsToDelete()
        {
            var search = new MFSearchBuilder(_vault);
            search.Deleted(false);
            search.Class(_settings.Class.ID);

            var searchResults = SearchHelpers.ExecuteSearch(search, LookIn.Vault);

            // The cut-off is midnight of today minus the retention: with 30 days, an object
            // created 31 days before today falls before the limit and is removed, while one
            // created 29 days before is kept.
            var limit = DateTime.Today.AddDays(-_settings.BackupFileRetention);

            // Get definition for 'Created' property.
            var createdProp = _vault.PropertyDefOperations.GetPropertyDef((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCreated);

            // The filter is deferred and runs as Cleanup enumerates the results; objects with no
            // usable Created value, or whose value is not a DateTime, are kept.
            return searchResults
                .Where(obj =>
                {
                    var lastModified = obj.GetProperty(createdProp.ID);

                    if (lastModified == null ||
                        lastModified.Value == null ||
                        lastModified.Value.IsUninitialized() ||
                        lastModified.Value.IsNULL() ||
                        lastModified.Value.IsEmpty())
                    {
                        return false;
                    }

                    var lastModifiedDate = lastModified.Value.Value;

                    if (lastModifiedDate is DateTime)
                        return (DateTime)lastModifiedDate < limit;

                    return false;
                });
        }
    }
}
