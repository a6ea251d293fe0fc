/*
 * Stores each backup as a new vault object of the configured type and class, with the
 * configuration text attached as a file. It deletes such objects once their creation date passes
 * the retention. Save builds the properties, creates the object and adds the file within a
 * check-out. Cleanup searches the configured class and deletes old objects one at a time. Failures
 * in both paths are logged as warnings and not rethrown.
 */
using MFilesAPI;
using MFilesAPI.Extensions;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;

namespace Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters
{
    public class VaultBackupExporter : ConfigurationBackupExporterBase
    {
        private readonly VaultSettings _settings;
        private readonly Vault _vault;
        private static readonly new Logger Log = LogManager.GetCurrentClassLogger();

        public VaultBackupExporter(VaultSettings settings, Vault vault)
            : base(vault)
        {
            _settings = settings;
            _vault = vault;
        }

        public override void Save(ConfigurationMetadata metadata, string configuration)
        {
            Log.Debug($"Creating configuration backup object {metadata.ExportGuid} in vault...");

            // Both values are needed below: the type to create the object and the class for its
            // class property. If either is missing, the backup is skipped with a warning.
            if (_settings?.ObjType == null || _settings?.Class == null)
            {
                Log.Warn($"Error exporting configuration backup {metadata.ExportGuid} to vault. " +
                    $"Configuration backup object type or class are not configured.");
                return;
            }

            try
            {
                var propertyValues = SetProperties(_settings, _vault, metadata);
                // The new object gets the configured ObjType ID as its type and the properties
                // built by SetProperties.
                var objVer = _vault.ObjectOperations.CreateNewObjectEx(_settings.ObjType.ID, propertyValues).ObjVer;
                var backupObject = new ObjVerEx(_vault, objVer);

                // The returned flag is handed to EndRequireCheckedOut, so the object is checked
                // back in only if this call checked it out.
                var checkedOut = backupObject.StartRequireCheckedOut();

                foreach (var file in GetFilesToAdd(metadata, configuration))
                {
                    backupObject.Vault.ObjectFileOperations.AddFile(backupObject.ObjVer, backupObject.Vault, file.Title, file.Extension, file.File);
                }

                backupObject.EndRequireCheckedOut(checkedOut);
                Log.Info($"New configuration backup object {metadata.ExportGuid} saved to vault by user {metadata.User.FullName}.");
            }
            catch (Exception e)
            {
                // A failure after the object was created also ends here, and the object created so
                // far stays in the vault.
                Log.Warn(e, $"Error creating configuration backup object {metadata.ExportGuid} in vault.");
            }
        }

        /// <summary>
        /// Returns a single file: the configuration as UTF-8 bytes in a memory stream, titled with
        /// the metadata key (metadata_&lt;guid&gt;) and given the txt extension.
        /// </summary>
        private static List<ObjectFileToAdd> GetFilesToAdd(ConfigurationMetadata metadata, string configuration)
        {
            List<ObjectFileToAdd> filesToAdd = new();
            var file = new ObjectFileToAdd(new MemoryStream(Encoding.UTF8.GetBytes(configuration)), MetadataKey(metadata), "txt");
            filesToAdd.Add(file);
            return filesToAdd;
        }

        /// <summary>
        /// Builds the new object's properties, appending each one with index -1. These are the
        /// class when set, a title that names the export GUID, and the user property when it is
        /// configured.
        /// </summary>
        private PropertyValues SetProperties(VaultSettings settings, Vault vault, ConfigurationMetadata metadata)
        {
            var values = new PropertyValues();
            if (settings.Class != null)
            {
                TypedValue classValue = new TypedValue();
                classValue.SetValue(MFDataType.MFDatatypeLookup, settings.Class?.ID);
                PropertyValue classPropValue = new PropertyValue();
                classPropValue.PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass;
                classPropValue.Value = classValue;
                values.Add(-1, classPropValue);
            }

            TypedValue valueTitle = new TypedValue();
            valueTitle.SetValue(MFDataType.MFDatatypeText, $"Extension Kit configuration {metadata.ExportGuid}");
            PropertyValue propValueTitle = new PropertyValue();
            propValueTitle.PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle;
            propValueTitle.Value = valueTitle;
            values.Add(-1, propValueTitle);

            if (settings.MFUser != null)
            {
                TypedValue value = new TypedValue();
                // MFIdentifier converts to the property definition's ID. The definition is fetched
                // so the value is set with whatever data type that definition has.
                var propDef = vault.PropertyDefOperations.GetPropertyDef((int)settings.MFUser);
                value.SetValue(propDef.DataType, metadata.User.UserId);
                PropertyValue propValue = new PropertyValue();
                propValue.PropertyDef = propDef.ID;
                propValue.Value = value;
                values.Add(-1, propValue);
            }

            return values;
        }

        public override void Cleanup()
        {
            // Zero retention turns removal off, and a missing type or class also skips it, as in
            // Save.
            if (_settings is null || _settings.ObjType == null || _settings.Class == null || _settings.BackupFileRetention == 0)
            {
                return;
            }

            foreach (var obj in TryGetObjsToDelete())
            {
                // Each deletion has its own try, so one failing object does not stop the rest.
                try
                {
                    obj?.Delete();
                }
                catch (Exception e)
                {
                    Log.Warn(e, $"Error deleting old configuration backup object {obj?.ID}.");
                }
            }
        }

        /// <summary>
        /// A failure while searching is logged and yields an empty list, so Cleanup deletes nothing
        /// on that pass.
        /// </summary>
        private IEnumerable<ObjVerEx> TryGetObjsToDelete()
        {
            try
            {
                return GetObjsToDelete();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error getting configuration backup objects to delete.");
                return new List<ObjVerEx>();
            }
        }

        /// <summary>
        /// Collects candidates by class only, looking at non-deleted latest versions.
        /// </summary>
        private IEnumerable<ObjVerEx> GetObjsToDelete()
        {
            var search = new MFSearchBuilder(_vault);
            search.Deleted(false);
            search.Class(new MFIdentifier(_settings.Class.ID));

            var objs = search.ExecuteSearch(LookIn.LatestObjVersion, 0);
            // The limit counts back from local midnight today. Example: with a retention of 30, an
            // object created 31 days ago is deleted. One created at noon 30 days ago is kept,
            // because it is later than midnight 30 days back.
            var limit = DateTime.Today.AddDays(-_settings.BackupFileRetention);
            var createdProp = _vault.PropertyDefOperations.GetPropertyDef((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCreated);
            return objs.Where(obj =>
            {
                var prop = obj.GetProperty(new MFIdentifier(createdProp.ID));
                // Objects whose Created value is missing, empty, null or not a DateTime are kept.
                if (prop?.Value == null || prop.Value.IsUninitialized() || prop.Value.IsNULL() || prop.Value.IsEmpty())
                {
                    return false;
                }

                if (prop.Value.Value is DateTime propDate)
                {
                    return propDate < limit;
                }

                return false;
            });
        }
    }
}
