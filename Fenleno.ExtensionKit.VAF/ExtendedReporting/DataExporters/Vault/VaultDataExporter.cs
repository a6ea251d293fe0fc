/*
 * Exports a report stream into files of a vault object, wrapping the change in a check-out and
 * check-in. ExportFromStream passes the exporter's Source and settings to ExportToObject. That
 * method checks the object out, lists the files of the checked-out version, asks the settings'
 * factory for a file action and runs it.
 */
using MFiles.VAF.Common;

using MFilesAPI;
using MFilesAPI.Extensions;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using Serilog;

using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Destination.Vault;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters.Vault
{
    public class VaultDataExporter : DataExporter
    {
        VaultExportDestination _settings;

        public VaultExportDestination Settings => _settings;

        public VaultDataExporter(VaultExportDestination settings, ObjVerEx source)
            : base(source)
        {
            _settings = settings;
        }
        public VaultDataExporter(VaultExportDestination settings, Vault vault)
            : base(vault)
        {
            _settings = settings;
        }
        
        protected override string ExportFromStream(Stream data, string extension)
        {
            return ExportToObject(Source, data, Settings);
        }
        
        /// <summary>
        /// Throws when there is no source object and returns null when the vault has no object
        /// operations. Otherwise it returns the unique ID of the modified object after check-in.
        /// </summary>
        public static string ExportToObject(ObjVerEx @object, Stream data, VaultExportDestination settings)
        {
            if (@object == null)
                throw new Exception("Source Object file export type cannot be used when no source is selected in configuration.");

            
            var vault = @object.Vault;

            if (vault?.ObjectOperations == null)
                return null;

            // Checking out by ObjID yields a new checked-out version; all later file changes
            // target that version rather than the source ObjVer.
            var objForModification = vault.ObjectOperations.CheckOut(@object.ObjVer.ObjID);
            var objForModificationObj = new ObjVerEx(vault, objForModification);
            try
            {
            // Files are read from the checked-out version. A null result becomes an empty list, so
            // the factory always receives a list.
            var objectFiles = objForModificationObj.Vault?.ObjectFileOperations?.GetFilesForModificationInEventHandler(objForModificationObj.ObjVer)?.Cast<ObjectFile>().ToList();

            if(objectFiles == null)
                objectFiles = new List<ObjectFile>();

            if(settings == null)
                settings = new VaultExportDestination();

            IObjectFileModifyAction fileModifier = settings.ObjectFileModifyFactory(objForModificationObj, data, objectFiles);

            // A null action means no file is changed, but the object is still checked in.
            if(fileModifier != null)
                fileModifier.Modify();

            // If Modify throws, the checkout is undone and the exception is passed on.
            vault.ObjectOperations.CheckIn(objForModificationObj.ObjVer);
            }
            catch
            {
                // Any failure inside the try, including reading the files or building the action,
                // undoes the checkout before rethrowing, so the object is not left checked out.
                vault.ObjectOperations.UndoCheckout(objForModificationObj.ObjVer);
                throw;
            }


            // Logging happens only after a successful check-in.
            Log.Verbose("Updated files on object {Obj}.", objForModificationObj.UniqueObjectID());

            return objForModificationObj.UniqueObjectID();
        }
    }
}
