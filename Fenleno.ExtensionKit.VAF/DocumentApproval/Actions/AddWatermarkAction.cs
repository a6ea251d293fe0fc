/*
 * Adds text watermarks to the PDF files on an M-Files object by checking the object out, rewriting
 * the matching files and checking it back in as a new version. ExecutePdfAction reads the
 * checked-in files as the source, filters the checked-out files through the inherited filename
 * wildcard, and passes each pair to TryAddWatermarkToFile. That method streams the source through
 * PdfHelpers with the watermarks from CreateWatermarks, whose text is expanded from placeholders
 * on the object. Errors while building watermarks or writing a file are logged rather than thrown,
 * so the check-in still runs.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Models;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using System.Linq;
using MFilesAPI.Extensions;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public class AddWatermarkAction: BasePdfAction
    {
        /// <summary>
        /// Each entry yields at most one watermark; a null sequence is treated as empty.
        /// </summary>
        public IEnumerable<WatermarkConfig> WatermarkConfig { get; set; }

        public AddWatermarkAction(IEnumerable<WatermarkConfig> watermarkConfig, string filenameWildcard, bool fromOriginal, Configuration config, Logging.Log log) : base(config, filenameWildcard, fromOriginal, log)
        {
            WatermarkConfig = watermarkConfig;
        }

        protected override ObjVer ExecutePdfAction(ObjID objID, Vault vault)
        {
            // This is the version before checkout; its files are the content that gets read, and
            // they are matched to the writable files by FileGUID.
            var latestVersion = vault.ObjectOperations.GetLatestObjVerEx(objID, false, false, false);
            var filesInVersion = vault.ObjectFileOperations.GetFiles(latestVersion);

            // Cast if possible.
            var files = filesInVersion == null ? null : filesInVersion.Cast<ObjectFile>();
            if (files == null)
            {
                Log.Verbose("No files on object {Obj}.", objID?.UniqueObjectID());
                return null;
            }

            // Get the original files (currently checked in).
            var origVersionWithFiles = new ObjVerEx(vault, latestVersion);
            // The wildcard filter below is evaluated against this object rather than the
            // checked-out version.
            ObjectHelpers.GetVersionWithOriginalFiles(origVersionWithFiles, vault);

            // Checkout.
            Log.Verbose("Adding watermarked files to object {Obj}.", objID?.UniqueObjectID());
            // Checkout creates the writable version whose files are fetched next; the loop
            // replaces their content and the check-in below commits them.
            var objVerToModify = vault.ObjectOperations.CheckOut(objID);
            var versionsInVersion = vault.ObjectFileOperations.GetFilesForModificationInEventHandler(objVerToModify.ObjVer);

            // Cast if possible.
            var filesInVersionCasted = versionsInVersion == null ? null : versionsInVersion.Cast<ObjectFile>();

            // Only take the ones where the wildcard matches.
            var filesToModify = filesInVersionCasted == null ? null : filesInVersionCasted.Where(f => FilenameWildcardMatches(origVersionWithFiles, f));

            // Add watermark to each file.
            foreach (var fileToModify in filesToModify)
            {
                // Pairs each writable file with the checked-in file of the same FileGUID, which is
                // the content read and watermarked.
                var originalFile = files.FirstOrDefault(f => f.FileGUID == fileToModify.FileGUID);
                Log.Verbose("Adding watermark to file {Filename} from object {Obj}.", 
                    fileToModify?.DiskFilename(),
                    objID?.UniqueObjectID());
                this.TryAddWatermarkToFile(objID, vault, originalFile, fileToModify);
            }

            // Checkin and return the objvers.
            var newObjVer = vault.ObjectOperations.CheckIn(objVerToModify.ObjVer);
            Log.Information("Added watermark to files on object {Obj}.", 
                objID?.UniqueObjectID());
            if (newObjVer == null)
                return null;
            return newObjVer.ObjVer;
        }

        
        private void TryAddWatermarkToFile(ObjID obj, Vault vault, ObjectFile downloadFile, ObjectFile uploadFile)
        {
            // The comparison lowercases the extension, so "PDF" and "Pdf" also pass; the extension
            // is compared without a dot.
            if (downloadFile.Extension.ToLower() != "pdf")
            {
                // Not handling the file.
                Log.Verbose("Skipping adding watermark to file {FilenameAndGuid} on object {Obj}. The file does not appear to be a valid PDF document.",
                    downloadFile.FilenameAndGuid(),
                    obj.UniqueObjectID());
                return;
            }
            // Declared outside the try so the finally block can dispose it; it is still null there
            // if CreateWatermarks threw.
            IEnumerable<Watermark> watermarks = null;
            try
            {
                watermarks = this.CreateWatermarks(obj, vault);

                // Write the watermarked file.
                using (var stream = new FileDownloadStream(downloadFile, vault))
                using (var targetStream = new FileUploadStream(uploadFile.FileVer, obj, vault))
                {
                    PdfHelpers.CreateFile(stream, targetStream, watermarks);
                    // The flag is set only after CreateFile returns; if CreateFile throws, it
                    // stays unset when the stream is disposed.
                    targetStream.AutomaticallyCommitOnDisposal = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error adding watermark to file {FilenameAndGuid} on object {Obj}.",
                    downloadFile?.FilenameAndGuid(),
                    obj?.UniqueObjectID());
            }
            finally
            {
                // Dispose.
                PdfHelpers.Dispose(watermarks);
            }
        }

        /// <summary>
        /// Create watermarks with the appropriate text and position from configuration.
        /// </summary>
        private IEnumerable<Watermark> CreateWatermarks(ObjID obj, Vault vault)
        {
            var watermarks = new List<Watermark>();

            // Passing true allows a checked-out version, so placeholders are expanded against the
            // version being modified.
            var latestVersion = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            var latestVersionEx = latestVersion == null ? null : new ObjVerEx(vault, latestVersion);

            // Starts at -1 because it is incremented first, giving zero-based positions in the
            // log; the third entry logs as 2.
            int i = -1;
            foreach (var watermarkCfg in this.WatermarkConfig ?? new WatermarkConfig[] { })
            {
                i++;

                // A failing entry is logged and skipped while the loop continues; a null entry
                // throws NullReferenceException on Text and is reported as invalid configuration.
                try
                {
                    // A null Text becomes empty, and if no latest version was found the text is
                    // empty too.
                    var text = latestVersionEx?.ExpandPlaceholderText(watermarkCfg.Text ?? string.Empty, 
                        true,
                        false) ?? string.Empty;
                    watermarks.Add(new Watermark(watermarkCfg.OnPages,
                        text,
                        watermarkCfg.ColorRGBA,
                        watermarkCfg.Size));
                }
                catch (NullReferenceException ex)
                {
                    Log.Warning(ex, "Unable to construct watermark [{Idx}] for object {Obj}. Invalid configuration.",
                        i,
                        obj?.UniqueObjectID());
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Unable to construct watermark [{Idx}] for object {Obj}.",
                        i,
                        obj?.UniqueObjectID());
                }
            }
            // Holds only the watermarks that were built; it may be empty.
            return watermarks;
        }
    }
}
