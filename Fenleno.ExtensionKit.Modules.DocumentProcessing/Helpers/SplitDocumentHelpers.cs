/*
 * Turns ordered split documents into files and attaches them to vault objects. One path saves each
 * piece to a path in a target directory and returns SourceObjectFileClass records. The other
 * renders each piece into an in-memory stream wrapped in ObjectFileToAdd. TryAddSplitFiles then
 * adds those files to the source object or to new objects, depending on SaveMode, and outputs the
 * objects it created. UpdateReferencesOnSource can take that list and write a reference to the new
 * objects onto the source. The class is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    public static class SplitDocumentHelpers
    {
        /// <summary>
        /// Shared loop for the path-based variants. For each split document in the given order, it
        /// builds a name from the config, saves through the supplied delegate, and records the
        /// result.
        /// </summary>
        private static List<SourceObjectFileClass> CreateObjectFileClasses<T>(SaveOptionsConfig config, IOrderedEnumerable<T> splitDocuments, ObjVerEx sourceObject, ObjectFile sourceObjectFile, string targetDirectory, string extension, Action<T, string> saveDocument)
            where T : SplitDocument
        {
            List<SourceObjectFileClass> createdFiles = new List<SourceObjectFileClass>();

            foreach (T splitDocument in splitDocuments)
            {
                string filename = config.GetFileName(sourceObject, sourceObjectFile, splitDocument);
                // ChangeExtension replaces the last extension of the combined path. For example,
                // directory "out", name "Report.part1" and extension "pdf" give "out\Report.pdf".
                // Two pieces whose generated names differ only after the last dot therefore map to
                // the same target path.
                string targetFile = Path.ChangeExtension(
                    Path.Combine(targetDirectory, filename), 
                    extension);

                // An exception from the delegate propagates out of the method. Files written in
                // earlier iterations stay in the directory.
                saveDocument(splitDocument, targetFile);

                createdFiles.Add(new SourceObjectFileClass
                {
                    Extension = extension,
                    Title = filename,
                    SourceFilePath = targetFile
                });
            }

            return createdFiles;
        }

        /// <summary>
        /// Each piece is always rendered as DOCX. The extension argument is only passed through as
        /// the file's extension and does not change the format.
        /// </summary>
        public static List<ObjectFileToAdd> CreateWordObjectFilesToAdd(SaveOptionsConfig config, IOrderedEnumerable<SplitDocumentWord> splitDocuments, ObjVerEx sourceObject, ObjectFile sourceObjectFile, string extension)
        {
            var createdFiles = new List<ObjectFileToAdd>();

            foreach (SplitDocumentWord splitDocument in splitDocuments)
            {
                var filename = config.GetFileName(sourceObject, sourceObjectFile, splitDocument);

                // The stream is not disposed here; it travels inside the returned ObjectFileToAdd.
                var memoryStream = new MemoryStream();
                splitDocument.Document.Save(memoryStream, Aspose.Words.SaveFormat.Docx);
                // Save leaves the position at the end of the stream, so it is rewound for any
                // later reader to start at the first byte.
                memoryStream.Position = 0;

                createdFiles.Add(new ObjectFileToAdd(memoryStream, filename, extension));
            }

            return createdFiles;
        }

        public static List<ObjectFileToAdd> CreatePdfObjectFilesToAdd(SaveOptionsConfig config, IOrderedEnumerable<SplitDocumentPdf> splitDocuments, ObjVerEx sourceObject, ObjectFile sourceObjectFile, string extension)
        {
            var createdFiles = new List<ObjectFileToAdd>();

            foreach (var splitDocument in splitDocuments)
            {
                var filename = config.GetFileName(sourceObject, sourceObjectFile, splitDocument);

                var memoryStream = new MemoryStream();
                // Unlike the Word variant, no save format is passed here.
                splitDocument.Document.Save(memoryStream);
                memoryStream.Position = 0;

                createdFiles.Add(new ObjectFileToAdd(memoryStream, filename, extension));
            }

            return createdFiles;
        }

        /// <summary>
        /// Both path-based wrappers save each piece straight to its target path and differ only in
        /// the split-document type they accept.
        /// </summary>
        public static List<SourceObjectFileClass> CreatePdfObjectFileClasses(SaveOptionsConfig config, IOrderedEnumerable<SplitDocumentPdf> splitDocuments, ObjVerEx sourceObject, ObjectFile sourceObjectFile, string targetDirectory, string extension) => 
            CreateObjectFileClasses(config, splitDocuments, sourceObject, sourceObjectFile, targetDirectory, extension, (splitDocument, targetFilePath) => splitDocument.Document.Save(targetFilePath));

        public static List<SourceObjectFileClass> CreateWordObjectFileClasses(SaveOptionsConfig config, IOrderedEnumerable<SplitDocumentWord> splitDocuments, ObjVerEx sourceObject, ObjectFile sourceObjectFile, string targetDirectory, string extension) => 
            CreateObjectFileClasses(config, splitDocuments, sourceObject, sourceObjectFile, targetDirectory, extension, (splitDocument, targetFilePath) => splitDocument.Document.Save(targetFilePath));

        /// <summary>
        /// Attempts to add split files to objects based on the provided configuration.
        /// </summary>
        /// <param name="sourceObject">The source object version.</param>
        /// <param name="objectFile">The object file.</param>
        /// <param name="files">List of files to add.</param>
        /// <param name="saveConfig">Save options configuration.</param>
        /// <param name="createdFiles">Output array of created object files.</param>
        /// <returns>True if files were successfully added; otherwise, false.</returns>
        public static bool TryAddSplitFiles(ObjVerEx sourceObject, ObjectFile objectFile, List<ObjectFileToAdd> files, SaveOptionsConfig saveConfig, out ObjectFile[] createdFiles, out List<ObjVerEx> createdObjects)
        {
            // The out values are set before the try block, so every false return still gives an
            // empty file array.
            createdFiles = Array.Empty<ObjectFile>();
            var createdFilesList = new List<ObjectFile>();
            // Objects are added as they are created. After a failure, this list still holds the
            // objects already made in the vault.
            createdObjects = new List<ObjVerEx>();

            try
            {
                foreach (var file in files)
                {
                    ObjectFile createdFile;

                    // Handle different save modes
                    switch (saveConfig.SaveMode)
                    {
                        case SaveMode.SaveToSource:
                            createdFile = BaseModification.AddObjectFileToExisting(sourceObject, objectFile, file);
                            break;

                        // In this mode each file becomes its own new object.
                        case SaveMode.SaveAsSingleObject:
                            (createdFile, ObjVerEx newObject) = CreateNewObjectWithFile(sourceObject, file, saveConfig.SaveAsObjects!);
                            createdObjects.Add(newObject);
                            break;

                        default:
                            // A mode not handled here skips every file, so the method returns true
                            // with an empty array.
                            continue; // Skip if mode is not recognized
                    }

                    // The method stops at the first null file. Files already attached to earlier
                    // targets remain.
                    if (createdFile is null)
                        return false; // File creation failed

                    createdFilesList.Add(createdFile);
                }

                createdFiles = createdFilesList.ToArray();
                return true; // All files added successfully
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds properties from the config, the source object and the file's title, creates an
        /// object of the configured type with that single file, then fetches a file from the new
        /// object using the "*" pattern.
        /// </summary>
        private static (ObjectFile file, ObjVerEx newObject) CreateNewObjectWithFile(ObjVerEx sourceObjEx,
            ObjectFileToAdd file,
            SaveAsObjectOptionConfig saveAsObjectOptionConfig)
        {
            var files = new List<ObjectFileToAdd> { file };

            var props = SaveAsObjectOptionConfig.GetPropertiesForNewObject(saveAsObjectOptionConfig, sourceObjEx, file.Title);
            int type = SaveAsObjectOptionConfig.GetTypeForNewObject(saveAsObjectOptionConfig, sourceObjEx);

            var newObject = BaseModification.CreateNewObjectWithFiles(sourceObjEx.Vault, type, props, files);

            return (ObjectHelpers.GetFileFromObject(newObject, new[] { "*" }), newObject);
        }

        /// <summary>
        /// Nothing is written unless at least one entry is non-null, the mode is
        /// SaveAsSingleObject, and a reference is configured. An empty list fails the first test.
        /// </summary>
        public static void UpdateReferencesOnSource(List<ObjVerEx> newObjects, ObjVerEx sourceObjEx, SaveOptionsConfig saveOptionsConfig)
        {
            if (newObjects.Exists(o => o != null) && saveOptionsConfig.SaveMode == SaveMode.SaveAsSingleObject)
            {
                Reference referenceOnSource = saveOptionsConfig.SaveAsObjects?.NewObjectRefOnSource;
                if (referenceOnSource is not null)
                {
                    // The whole list, including any null entries, is handed on unchanged.
                    SaveAsObjectOptionConfig.UpdateReferencePropertyOnObject(sourceObjEx, referenceOnSource,
                        newObjects);
                }
            }
        }

    }
}
