/*
 * Saves a delivery notification e-mail onto the vault object it refers to, as an .eml file.
 * ExecuteAction checks the stored flag, reads the version number from the stored ObjVer string and
 * passes it to AddDeliveryNotificationToObject. That method writes the message to a temporary
 * download folder and hands the file to AddFileToObject. AddFileToObject checks the object out,
 * replaces any file with the same title, adds the new file and checks the object in, undoing the
 * checkout on failure. Errors while adding the file are logged as warnings and are not rethrown to
 * ExecuteAction's caller.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using MimeKit;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Email.DeliveryNotifications.Handlers
{
    public class DeliveryNotificationFileToObjectHandler : DeliveryNotificationBaseHandler
    {
        public DeliveryNotificationFileToObjectHandler(string status) : base(status) { }

        public override void ExecuteAction(
            ObjVerEx obj, MimeMessage message, EmailNotificationNvs nvsValue)
        {
            if (nvsValue is null || !nvsValue.SaveDeliveryNotification)
                return;

            // An unparsable ObjVer string gives -1, and the value is null only if parsing returns
            // null. The number is used only in the file title, not to choose which version is
            // changed.
            int? version =
                MFiles.VAF.Common.MFUtils.IsObjVerString(nvsValue.ObjVerID) ? MFiles.VAF.Common.MFUtils.ParseObjVerString(nvsValue.ObjVerID)?.Version : -1;

            AddDeliveryNotificationToObject(obj, message, version);

            Log.Information(
                            "Delivery notification {DeliveryNotification} added to object {Obj}.",
                            message.Subject,
                            obj.TryGetObjIDString());
        }

        private void AddDeliveryNotificationToObject(ObjVerEx obj, MimeMessage message, int? notificationForVersion = null)
        {
            if (message is null || obj is null)
                return;

            try
            {
                using (FileDownloadLocation location = new FileDownloadLocation())
                {
                    // The downloaded .eml file is deleted with this folder when the using block
                    // ends, after AddFileToObject has run.
                    location.CleanDirectoryOnDisposal = true;

                    string downloadFileName = DownloadMessageToFile(message, location.Directory?.FullName);
                    // The title is also the match key for replacement. For example, subject
                    // "Delivered" with version 5 gives "Delivered (5)", and a null version gives
                    // "Delivered (-1)". A repeat notification with the same subject and version
                    // therefore replaces the earlier file.
                    SourceObjectFileClass sourceFile = new SourceObjectFileClass
                    {
                        SourceFilePath = downloadFileName,
                        Extension = "eml",
                        Title = string.Format(
                            "{0} ({1})",
                            message.Subject,
                            notificationForVersion ?? -1)
                    };

                    AddFileToObject(obj, sourceFile);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error adding delivery notification {DeliveryNotification} to object {Obj}.", message.Subject, obj.TryGetObjIDString());
            }
        }

        private static void AddFileToObject(ObjVerEx obj, SourceObjectFileClass sourceFile)
        {
            if (obj is null)
                throw new ArgumentNullException(nameof(obj), "Object not set.");

            if (sourceFile is null)
                throw new ArgumentNullException(nameof(sourceFile), "File not set.");

            // The object is checked out first, so the file list is read and changed on the
            // checked-out version.
            obj.CheckOut();

            IEnumerable<ObjectFile> files = obj.Vault.ObjectFileOperations
                .GetFilesForModificationInEventHandler(obj.ObjVer).Cast<ObjectFile>();

            try
            {
                // A single-file document holds only one file, so the flag is cleared before
                // another file can be added.
                if (obj.Info?.SingleFile ?? false)
                {
                    obj.SaveProperty(
                        MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject,
                        MFDataType.MFDatatypeBoolean, false);
                }

                // Files are matched by title alone, so the extension is ignored.
                ObjectFile existingFile = files?.FirstOrDefault(f => f?.Title == sourceFile.Title);

                if (existingFile != null)
                {
                    obj.Vault?.ObjectFileOperations?.RemoveFile(obj.ObjVer, existingFile.FileVer);
                }

                obj.Vault?.ObjectFileOperations?.AddFile(obj.ObjVer, sourceFile.Title,
                    sourceFile.Extension, sourceFile.SourceFilePath);

                obj.CheckIn();
            }
            catch (Exception)
            {
                // Undoing the checkout leaves the object unchanged, and the exception is rethrown
                // so that AddDeliveryNotificationToObject logs it.
                obj.ForceUndoCheckout();
                throw;
            }
        }

        private static string DownloadMessageToFile(MimeMessage message, string folder)
        {
            if (message is null)
                throw new ArgumentNullException(nameof(message), "E-mail message was null.");

            if (string.IsNullOrWhiteSpace(folder))
                throw new ArgumentNullException(nameof(folder), "Folder for e-mail download not set.");

            // A new GUID name keeps each download distinct within the folder.
            string fileName = Path.Combine(folder, $"{Guid.NewGuid():D}.eml");

            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                // MimeKit writes the whole message, headers included, so the saved file is a
                // complete .eml.
                message.WriteTo(stream);
            }

            return fileName;
        }
    }
}
