/*
 * Stamps configured text and image signatures onto PDF files of a vault object and checks the
 * result in as a new version. ExecutePdfAction reads the object's files, checks the object out,
 * and pairs each checked-out file that passes the filename filter with the earlier file of the
 * same GUID. TrySignFile then streams that source file through PdfHelpers.CreateFile into the
 * checked-out file. Signatures are built per file from the SignatureConfig list, expanding
 * placeholders against the object, and images come from a path or from a file on the object or a
 * referenced object. Failures on one signature or one file are logged as warnings and skipped, and
 * the check-in still proceeds.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Core;
using MFilesAPI;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Models;
using Fenleno.ExtensionKit.VAF.Logging;
using Fenleno.VAF.Helpers.Extensions;
using MFilesAPI.Extensions;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public class AddSignatureAction : BasePdfAction
    {
        /// <summary>
        /// Read on every signing pass; null is treated as an empty list and yields no signatures.
        /// </summary>
        public IEnumerable<SignatureConfig> SignatureConfig { get; set; }

        public AddSignatureAction(IEnumerable<SignatureConfig> signatureConfig, string filenameWildcard, bool fromOriginal, Configuration config, Log log) : base(config, filenameWildcard, fromOriginal, log) {
            this.SignatureConfig = signatureConfig;
        }

        protected override ObjVer ExecutePdfAction(ObjID objID, Vault vault)
        {
            var objver = vault.ObjectOperations.GetLatestObjVerEx(objID, false, false, false);

            // Check if the object has files to use to create a watermarked version
            var objVerFiles = vault.ObjectFileOperations.GetFiles(objver)?.Cast<ObjectFile>();
            // A null file collection ends the action before checkout and returns null, so no new
            // version is created; an empty collection does not stop here.
            if (objVerFiles is null)
            {
                Log.Verbose("No files on object {Obj}.", objID?.UniqueObjectID());
                return null;
            }

            Log.Verbose("Adding watermarked files to object {Obj}.", objID?.UniqueObjectID());

            // Make changes
            //  Get current version after checkout  
            var checkedOutVersion = vault.ObjectOperations.CheckOut(objID);
            // Wrapped so each checked-out file can be tested by FilenameWildcardMatches against
            // this version.
            var checkedOutObjVerEx = new ObjVerEx(vault, checkedOutVersion);

            // Get source file for every file (matched by file GUID), and add the watermark to it 
            var checkedOutVersionFiles = vault.ObjectFileOperations
                .GetFilesForModificationInEventHandler(checkedOutVersion.ObjVer)?
                .Cast<ObjectFile>()?
                .Where(f => FilenameWildcardMatches(checkedOutObjVerEx, f));
            foreach (var checkedOutFile in checkedOutVersionFiles)
            {
                // The pre-checkout file with the same FileGUID supplies the content to read, and
                // the checked-out file receives the stamped output.
                var originalFile = objVerFiles.FirstOrDefault(f => f.FileGUID == checkedOutFile.FileGUID);

                Log.Verbose("Adding watermark to file {Filename} from object {Obj}.", checkedOutFile?.DiskFilename(), objID?.UniqueObjectID());
                // Errors are caught inside TrySignFile, so one failing file does not stop the
                // other files or the check-in.
                TrySignFile(objID, vault, originalFile, checkedOutFile);
            }

            // Check the object in and return its new ObjVer
            var updatedObjVer = vault.ObjectOperations.CheckIn(checkedOutVersion.ObjVer);

            Log.Information("Added watermark to files on object {Obj}.", objID?.UniqueObjectID());

            // Returns the ObjVer of the newly checked-in version, or null if CheckIn returned
            // null.
            return updatedObjVer?.ObjVer;
        }

        private void TrySignFile(ObjID obj, Vault vault, ObjectFile downloadFile, ObjectFile uploadFile)
        {
            // Only the extension is checked, case-insensitively: "PDF" becomes "pdf" and passes,
            // while "docx" is skipped and the checked-out file is left unchanged.
            if (downloadFile.Extension.ToLower() != "pdf")
            {
                Log.Verbose("Skipping signing file {FileTitle} on object {Obj}. The file does not appear to be a valid PDF document.", downloadFile.Title, obj.UniqueObjectID());

                return;
            }
            // Declared outside the try so the finally block can release the signatures whether
            // creation or writing failed; it stays null if CreateSignatures throws.
            IEnumerable<Signature> signatures = null;
            try
            {
                // Signatures are rebuilt for every file, so placeholder expansion and image
                // lookups run once per PDF.
                signatures = CreateSignatures(obj, vault);
                using (var from = new FileDownloadStream(downloadFile, vault))
                using (var to = new FileUploadStream(uploadFile.FileVer, obj, vault, true))
                {
                    PdfHelpers.CreateFile(from, to, signatures);
                    // This is set only after CreateFile returns, so if the write throws, the
                    // stream reaches disposal without this line having run.
                    to.AutomaticallyCommitOnDisposal = true;
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error adding signature to file {FilenameAndGuid} on object {Obj}.", downloadFile?.FilenameAndGuid(), obj?.UniqueObjectID());
            }
            finally
            {
                PdfHelpers.Dispose(signatures);
            }
        }

        /// <summary>
        /// Builds one signature per config entry in order. Entries whose type is neither Text nor
        /// Image produce null and are dropped, and entries that throw are logged with their index
        /// and skipped. For example, with three configs where the second has no Location, entries 0
        /// and 2 give signatures and a warning is logged for [1].
        /// </summary>
        private IEnumerable<Signature> CreateSignatures(ObjID obj, Vault vault)
        {
            var objver = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            var objv = new ObjVerEx(vault, objver);
            var signatures = new List<Signature>();
            // Starts at -1 and is incremented first inside the try, so the logged index equals the
            // entry's zero-based position.
            var i = -1;
            foreach (var sigConfig in SignatureConfig ?? new SignatureConfig[0])
            {
                try
                {
                    i++;
                    var signature = CreateSignature(objv, sigConfig);
                    if (signature != null)
                    {
                        signatures.Add(signature);
                    }
                }
                catch (NullReferenceException ex)
                {
                    Log.Warning(ex, "Unable to construct signature [{Idx}] for object {Obj}. Invalid configuration.", i, obj?.UniqueObjectID());
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Unable to construct signature [{Idx}] for object {Obj}.", i, obj?.UniqueObjectID());
                }
            }

            return signatures;
        }

        private static Signature CreateSignature(ObjVerEx objVerEx, SignatureConfig sig)
        {
            // Location and its Offset are dereferenced before the type switch, so a config missing
            // either fails here with a NullReferenceException, which the caller logs as an invalid
            // configuration.
            var signatureLocationOffset = new XSize(sig.Location.Offset.X, sig.Location.Offset.Y);

            switch (sig.SignatureType)
            {
                case SignatureType.Text:
                    // A null Text value becomes empty before expansion, and a null result also
                    // becomes empty, so TextSignature is never given null text.
                    var placeholderValues = objVerEx?.ExpandPlaceholderText(sig.Text.Text ?? string.Empty, true);

                    return new TextSignature(placeholderValues ?? string.Empty, sig.Text.ColorRGBA, sig.Text.Size, sig.Location.Anchor, signatureLocationOffset, sig.OnPages);
                case SignatureType.Image:
                    var signatureImage = GetImage(objVerEx, sig.Image);
                    // An unset MaxWidth or MaxHeight becomes null instead of a default; for
                    // example, MaxWidth 200 with no MaxHeight gives (200.0, null).
                    var maxWidth = sig.Image.MaxWidth is int iw ? (double?)iw : null;
                    var maxHeight = sig.Image.MaxHeight is int ih ? (double?)ih : null;

                    return new ImageSignature(signatureImage, maxWidth, maxHeight, sig.Location.Anchor, signatureLocationOffset, sig.OnPages);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null config and an unknown ImageType both throw; CreateSignatures catches the
        /// exception, logs it and skips that signature.
        /// </summary>
        private static XImage GetImage(ObjVerEx obj, ImageConfig img)
        {
            if (img is null)
            {
                throw new Exception("Invalid image config.");
            }
            switch (img.ImageType)
            {
                case ImageType.FromPath:
                    return PdfHelpers.GetImage(img.Path);
                case ImageType.FromObject:
                    var imageFile = FetchObjectFile(obj, img.Property, img.FilenameWildcard);
                    if (imageFile is null)
                    {
                        throw new Exception("Image file was not found.");
                    }
                    // The download is copied into memory, and the MemoryStream is passed to
                    // PdfHelpers.GetImage; only the download stream is disposed here.
                    var imageMemoryStream = new MemoryStream();
                    using (var imageFileStream = new FileDownloadStream(imageFile, obj.Vault))
                    {
                        imageFileStream.CopyTo(imageMemoryStream);

                        return PdfHelpers.GetImage(imageMemoryStream);
                    }
                default:
                    break;
            }

            throw new Exception("Invalid image config.");
        }

        private static ObjectFile FetchObjectFile(ObjVerEx obj, string propertyExpression, string wildcard)
        {
            // With a property expression, the first object of the expanded reference tree is used;
            // a blank expression means the object's own files are searched.
            var propertyObj = !string.IsNullOrWhiteSpace(propertyExpression)
                ? obj.ExpandReferenceTree(propertyExpression, true)?.FirstOrDefault()
                : obj;
            if (propertyObj is null)
            {
                return null;
            }

            var objectFiles = propertyObj.Vault.ObjectFileOperations.GetFiles(propertyObj.ObjVer)?.Cast<ObjectFile>();
            if (objectFiles is null || !objectFiles.Any())
            {
                return null;
            }

            // The first file whose file-system name matches the wildcard is returned, in the order
            // GetFiles gives them, and each regex match is limited to one minute.
            var wildcardRegex = FileHelpers.WildcardToRegex(wildcard);
            foreach (ObjectFile objFile in objectFiles)
            {
                if (Regex.IsMatch(objFile.GetNameForFileSystem(), wildcardRegex, RegexOptions.None, TimeSpan.FromMinutes(1)))
                {
                    return objFile;
                }
            }

            return null;
        }

    }
}
