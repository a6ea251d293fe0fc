/*
 * Inserts the configured images into a Word file attached to an object. It downloads the stored
 * file to a temporary location and opens it read-write. For each image config it loads the image
 * with ImageHelpers and writes it at the bookmark with Image2WordWriter, feeding each output
 * stream into the next write. A final non-null stream is handed back as the updated file;
 * otherwise only a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertImage;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    public class InsertImageFileAction : FileAction
    {
        private readonly IEnumerable<InsertImageConfig> _insertImageConfigs;

        private IEnumerable<InsertImageConfig> InsertImageConfigs => _insertImageConfigs;

        public InsertImageFileAction(IEnumerable<InsertImageConfig> insertImageConfigs, IEnumerable<string> sourceFilenameWildcards,
                                     Configuration config) : base(sourceFilenameWildcards, config)
        {
            _insertImageConfigs = insertImageConfigs;
        }

        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode,
                                                     out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, 
                                                     ObjectFile sourceFile = null)
        {
            // Cleared first so that an early return leaves no file to update.
            updatedFile = null;

            var objVer = new MFiles.VAF.Common.ObjVerEx(vault, obj);
            
            // check if some configurations, otherwise return
            var insertImageConfigs = InsertImageConfigs?.ToList();
            // With an empty list the loop is skipped and the downloaded stream itself is returned
            // as the update, its content unchanged.
            insertImageConfigs ??= new List<InsertImageConfig>();

            if (objFile == null)
                return;

            // create copy of original file
            Stream docStream;

            // The temporary directory is removed when this block ends, after every insertion has
            // run.
            using (var tmpDest = new UniqueTmpFileDownloadLocation())
            {
                tmpDest.CleanDirectoryOnDisposal = true;
                var temporaryFileDownload = tmpDest.DownloadFile(objFile, vault);
                docStream = temporaryFileDownload.TargetFile
                                                 .Open(FileMode.Open, FileAccess.ReadWrite);

                foreach (var imageConfig in insertImageConfigs)
                {
                    var image = ImageHelpers.GetImage(objVer, imageConfig);

                    var insertImageObjectConfig =
                        new InsertImageObjectConfig(docStream, imageConfig.WordBookmark,
                                                    new List<Stream> { image }, imageConfig.MaxWidth, imageConfig.MaxHeight,
                                                    ErrorHandlingBehaviour, imageConfig.InsertImageBehaviour ==
                                                    InsertImageBehaviour.Replace);
                    // Each write's first output becomes the input of the next image; if a write
                    // returns nothing, the next config receives a null stream.
                    docStream = new Image2WordWriter().WriteData(insertImageObjectConfig).FirstOrDefault();
                }
            }

            // Only the stream from the last write decides success or failure.
            if (docStream != null)
            {
                Log.Info("Rule action sucessfully inserted image in word file {FileName}",  objFile.GetNameForFileSystem());
                updatedFile = new ObjectFileForUpdate(objFile, docStream);
                return;
            }

            Log.Warn("Rule action failed to insert image in word file {FileName}", objFile.GetNameForFileSystem());
        }
    }
}
