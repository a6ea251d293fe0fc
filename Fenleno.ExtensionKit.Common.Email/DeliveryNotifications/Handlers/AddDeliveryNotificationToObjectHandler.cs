/*
 * Saves a delivery notification e-mail body as an .eml file on an M-Files object. ExecuteAction
 * writes the bytes to a GUID-named file in a temporary download folder. AddFileToObject then
 * checks the object out, turns off single-file mode if it is on, replaces a file with the same
 * title, adds the new file and checks in. The folder is cleaned when the FileDownloadLocation is
 * disposed, after the file has been added.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using System;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Email.DeliveryNotifications.Handlers
{
    public class AddDeliveryNotificationToObjectHandler : DeliveryNotificationBaseHandler
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public AddDeliveryNotificationToObjectHandler(string status) : base(status) { }

        public override void ExecuteAction(ObjVerEx obj, byte[] body, string subject, string inReplyTo, EmailNotificationNvs nvsValue)
        {
            // Proceeds only when nvsValue is non-null, its SaveDeliveryNotification flag is true
            // and body is non-null; a null nvsValue gives null from the negation, which "?? true"
            // turns into an early return.
            if ((!nvsValue?.SaveDeliveryNotification ?? true) || body == null)
                return;

            // The version comes from the stored ObjVer string; a string that does not parse gives
            // -1, and a null parse result becomes -1 in the title below.
            int? version = MFUtils.IsObjVerString(nvsValue.ObjVerID) ? MFUtils.ParseObjVerString(nvsValue.ObjVerID)?.Version : -1;

            using (var fileDownloadLocation = new FileDownloadLocation())
            {
                // The temporary .eml file is deleted with its folder once the block ends, after
                // AddFileToObject has copied it into the vault.
                fileDownloadLocation.CleanDirectoryOnDisposal = true;
                var messageFilePath = DownloadMessageToFile(body, fileDownloadLocation.Directory?.FullName);
                _logger.Trace("Downloaded message to file {MessageFilePath}.", messageFilePath);

                // The title is the subject plus the version, e.g. subject "Delivered" and version
                // 3 give "Delivered (3)", so repeats for the same version replace the same file.
                AddFileToObject(obj, messageFilePath, $"{subject} ({(version ?? -1)})");
                _logger.Info("Delivery notification {DeliveryNotification} added to object {Obj}.", subject, obj.TryGetObjIDString());
            }
        }

        public static void AddFileToObject(ObjVerEx obj, string filePath, string title)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj), "Object not set.");

            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath), "File not set.");

            var file = new SourceObjectFileClass
            {
                SourceFilePath = filePath,
                Extension = "eml",
                Title = title
            };

            // The object must be checked out before its files or properties can change; every
            // failure inside the try undoes this checkout.
            obj.CheckOut();

            var allFiles = ((IVaultObjectFileOperations)obj.Vault.ObjectFileOperations).GetFilesForModificationInEventHandler(obj.ObjVer).Cast<ObjectFile>();

            try
            {
                // A single-file object cannot hold a second file, so the flag is cleared before
                // adding the .eml.
                if (obj.Info?.SingleFile == true)
                    obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFile, MFDataType.MFDatatypeBoolean, false);

                // Only the first file whose title matches is removed, so a repeated notification
                // replaces its earlier copy instead of adding a duplicate.
                var existingFile = allFiles.FirstOrDefault(f => f?.Title == file.Title);
                if (existingFile != null)
                    obj.Vault?.ObjectFileOperations?.RemoveFile(obj.ObjVer, existingFile.FileVer);

                obj.Vault?.ObjectFileOperations?.AddFile(obj.ObjVer, file.Title, file.Extension, file.SourceFilePath);
                obj.CheckIn();
            }
            catch (Exception)
            {
                // Undoing the checkout leaves the object unchanged and unlocked before the
                // exception is rethrown to the caller.
                obj.ForceUndoCheckout();
                throw;
            }
        }

        private static string DownloadMessageToFile(byte[] message, string folder)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message), "E-mail message was null.");

            if (string.IsNullOrWhiteSpace(folder))
                throw new ArgumentNullException(nameof(folder), "Folder for e-mail download not set.");

            // A new GUID name keeps the file from clashing with other files in the folder.
            var filePath = Path.Combine(folder, $"{Guid.NewGuid():D}.eml");
            File.WriteAllBytes(filePath, message);

            return filePath;
        }
    }
}
