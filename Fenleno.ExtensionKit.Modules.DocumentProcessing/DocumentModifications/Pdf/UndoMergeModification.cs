/*
 * Restores the file that existed before a merge by downloading an earlier copy of the same object
 * file from the vault. The version is found through labels: the latest version that carries the
 * label and contains the file, or else the first version containing it. The version just before
 * that one supplies the file with the same ID, and the current file is used when the found version
 * is the first. The earlier file replaces the input only when its name matches one of the
 * wildcards. Its extension is recorded in the document info so the caller can rename the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class UndoMergeModification : BasePdfModification
    {
        /// <summary>
        /// Patterns the earlier file's name must match; without a match the input stream is
        /// returned unchanged.
        /// </summary>
        public IEnumerable<string> OriginalFilenameWildcards { get; set; }
        /// <summary>
        /// Label passed to GetLatestLabeledVersion; it may be null.
        /// </summary>
        public string LabeledWith { get; set; }

        public UndoMergeModification(IEnumerable<string> originalFilenameWildcards, Configuration config, string labeledWith = null) 
            : base(config)
        {
            LabeledWith = labeledWith;
            OriginalFilenameWildcards = originalFilenameWildcards;
        }

        protected override Stream Modify(
            Vault vault, 
            ObjVer obj, 
            ObjectFile objFile, 
            Stream file, 
            out ObjectFile[] createdObjectFiles,
            ModifiedDocumentInfo docInfo)
        {
            // Undoing a merge replaces the stream but adds no files.
            createdObjectFiles = new ObjectFile[0];
            var current = new ObjVerEx(vault, obj);

            // A null result, whether from null input or from no file with the same ID in the
            // earlier version, is turned into an exception.
            var unmergedObjectFile = GetLabeledOrOriginalObjectFile(vault, obj, objFile, current, LabeledWith);
            if(unmergedObjectFile == null)
            {
                throw new UndoMergeException(
                    $"Unable to fetch unmerged version of file '{file}' on object {obj.TryGetObjVerString()}.");
            }

            // A name that matches none of the wildcards keeps the current content.
            var wildcardMatch = current.FilenameMatchesWildcard(unmergedObjectFile, OriginalFilenameWildcards);
            if(!wildcardMatch) return file;

            // Trimmed and lowercased, so '.PDF' becomes 'pdf'; a null extension stays null.
            docInfo.NewExtension = unmergedObjectFile.Extension?.TrimStart('.').ToLower();

            // Downloads the earlier file in its native format.
            using(var downloadStream = new MFilesAPI.Extensions.FileDownloadStream(
                unmergedObjectFile, vault, MFFileFormat.MFFileFormatNativeFormat
            ))
            {
                // Copied into a memory stream because the download stream is disposed when the
                // using block ends; the caller receives the rewound copy.
                var memStream = new MemoryStream();
                downloadStream.CopyTo(memStream);
                memStream.Position = 0;

                Log.Debug("Unmerged file {File} on object {Obj}, version {ObjVer}.", 
                    unmergedObjectFile.GetNameForFileSystem(), obj.TryGetObjIDString(), obj.TryGetObjVerString());

                return memStream;
            }
        }

        /// <summary>
        /// Resolves which ObjectFile to download. It throws when no version can be found and
        /// returns objFile itself when the chosen version is the current one. Otherwise it looks up
        /// the file with the same ID in the chosen version.
        /// </summary>
        private ObjectFile GetLabeledOrOriginalObjectFile(Vault vault, ObjVer obj, ObjectFile objFile, ObjVerEx current, 
            string labeledWith = null)
        {
            if(vault == null || obj == null || objFile == null || current == null) return null;

            var objWithLabel = GetLatestVersionFromLabels(current, objFile, labeledWith);
            if(objWithLabel == null)
            {
                throw new UndoMergeException(
                    $"Unable to fetch object {obj.TryGetObjIDString()} version with unmerged version of file '{objFile.Title}'.");
            }

            // GetLatestVersionFromLabels returns the current object when the found version is
            // version 1, so this branch means there is no earlier version to take the file from.
            if(objWithLabel.Version == obj.Version)
            {
                Log.Debug("No version found with label {Label} of object {Obj} and '{File}'.", 
                    labeledWith, obj.TryGetObjIDString(), objFile.Title);
                return objFile;
            }

            // Lists the files of the chosen version; a null list is treated as an error.
            var originalFiles = vault.ObjectFileOperations.GetFiles(objWithLabel.ObjVer)?.Cast<ObjectFile>();
            if(originalFiles == null)
            {
                throw new UndoMergeException(
                    $"Unable to fetch original of file '{objFile.Title}' from object {obj.TryGetObjVerString()}, version {objWithLabel.Version}.");
            }

            // Matched by file ID; gives null if the file is absent from that version.
            return originalFiles.FirstOrDefault(f => f.ID == objFile.ID);
        }

        /// <summary>
        /// Picks the version to read the earlier file from: the one before the latest labeled
        /// version containing the file, or before the first version containing it. For example, a
        /// label on version 5 gives version 4, and a found version of 1 gives the current object.
        /// </summary>
        private static ObjVerEx GetLatestVersionFromLabels(ObjVerEx obj, ObjectFile objFile, string labeledWith)
        {
            if(obj == null || objFile == null) return null;

            // Only labeled versions that contain this file are considered.
            var latestWithLabel = obj.GetLatestLabeledVersion(labeledWith,
                ver => ver.VersionContainsFile(objFile)
            );

            //Fallback for fetching original file before any labels was set
            var latestWithLabelOrFirstVersion = latestWithLabel 
                ?? obj.GetFirstVersion(ver => ver.VersionContainsFile(objFile));

            // Version 1 has no previous version, so the current object is returned instead; when
            // both lookups find nothing, the result is null.
            return latestWithLabelOrFirstVersion?.Version == 1 
                ? obj : latestWithLabelOrFirstVersion?.PreviousVersion;
        }
    }
}
