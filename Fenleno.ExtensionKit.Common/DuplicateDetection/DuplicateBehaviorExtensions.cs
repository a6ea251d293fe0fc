/*
 * Turns incoming files into an ObjectForUpdate for an existing object, according to a
 * DuplicateBehavior. Both public overloads read the object's files once, look for a match on title
 * and extension, and ask two private helpers which result applies: an update of the matched file
 * or a new file. For any one file at most one helper returns a value, so each incoming file yields
 * one update, one addition or nothing. The result carries the object's ID string and lists that
 * are empty rather than null.
 */
using MFiles.VAF.Logging;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.VAF.Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.DuplicateDetection
{
    public static class DuplicateBehaviorExtensions
    {
        public static ObjectForUpdate GetObjectForUpdate(
            this DuplicateBehavior replaceBehaviour,
            Stream file,
            string fileName,
            ObjVerEx destinationObject)
        {
            // Title equality is case-sensitive but the extension compare ignores case. An incoming
            // "report.PDF" matches an existing report.pdf, while "Report.pdf" does not.
            var existingFiles = destinationObject.GetFilesFromObject("*").ToList();
            // Matching is by title and extension, so "report.pdf" does not match an existing
            // "report.docx"; the first file with that title and extension wins.
            var existingFile = existingFiles.Find(f => f.Title == Path.GetFileNameWithoutExtension(fileName)
                && string.Equals(f.Extension, Path.GetExtension(fileName).TrimStart('.'), StringComparison.OrdinalIgnoreCase));
            
            // With Skip and a matching file, both helpers return null and the incoming file is
            // ignored.
            var objectFileForUpdate = GetObjectFileForUpdate(replaceBehaviour, file, existingFiles, existingFile);
            var objectFileToAdd = GetObjectFileToAdd(replaceBehaviour, file, fileName, existingFiles, existingFile);

            var objId = destinationObject.TryGetObjIDString();

            // In this overload each list holds zero or one entry.
            return new ObjectForUpdate(
                objId, 
                filesForUpdate: objectFileForUpdate != null ? new List<ObjectFileForUpdate>
                {
                    objectFileForUpdate
                } : new List<ObjectFileForUpdate>(), 
                filesToAdd:  objectFileToAdd != null ? new List<ObjectFileToAdd>
                {
                    objectFileToAdd
                } : new List<ObjectFileToAdd>());
        }

        
        public static ObjectForUpdate GetObjectForUpdate(
            this DuplicateBehavior replaceBehaviour,
            Dictionary<string, Stream> files,
            ObjVerEx destinationObject)
        {
            var existingFiles = destinationObject.GetFilesFromObject("*").ToList();

            var filesToUpdate = new List<ObjectFileForUpdate>();
            var filesToAdd = new List<ObjectFileToAdd>();

            // Each key is an incoming file name and its value the content. Every file is matched
            // against the list read before the loop.
            foreach (var kvp in files)
            {
                // Matching is by title and extension, as in the single-file form.
                var existingFile = existingFiles.Find(f => f.Title == Path.GetFileNameWithoutExtension(kvp.Key)
                    && string.Equals(f.Extension, Path.GetExtension(kvp.Key).TrimStart('.'), StringComparison.OrdinalIgnoreCase));

                var objectFileForUpdate = GetObjectFileForUpdate(replaceBehaviour, kvp.Value, existingFiles, existingFile);
                var objectFileToAdd = GetObjectFileToAdd(replaceBehaviour, kvp.Value, kvp.Key, existingFiles, existingFile);
                
                
                // Null results are skipped, so an ignored file appears in neither list.
                if(objectFileForUpdate != null)
                    filesToUpdate.Add(objectFileForUpdate);
                if(objectFileToAdd != null)
                    filesToAdd.Add(objectFileToAdd);
            }

            return new ObjectForUpdate(
                destinationObject.TryGetObjIDString(),
                filesForUpdate: filesToUpdate,
                filesToAdd:  filesToAdd);
        }

        /// <summary>
        /// Returns an update only when a file with the same title and extension exists and the
        /// policy is Overwrite.
        /// </summary>
        private static ObjectFileForUpdate GetObjectFileForUpdate(
            DuplicateBehavior replaceBehaviour,
            Stream file,
            List<MFilesAPI.ObjectFile> existingFiles,
            MFilesAPI.ObjectFile existingFile)
        {
            if (!existingFiles.Any())
                return null;
            if (existingFile is null)
                return null;


            switch (replaceBehaviour)
            {
                case DuplicateBehavior.Skip:
                    return null;
                case DuplicateBehavior.Overwrite:
                    // The update pairs the matched existing file with the new stream.
                    return new ObjectFileForUpdate(existingFile, file);
                case DuplicateBehavior.CreateNew:
                    return null;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Returns a new file when no file with the same title and extension exists, whatever the
        /// policy; Skip and Overwrite add nothing for a matching file.
        /// </summary>
        private static ObjectFileToAdd GetObjectFileToAdd(
            DuplicateBehavior replaceBehaviour,
            Stream file,
            string fileName,
            List<MFilesAPI.ObjectFile> existingFiles,
            MFilesAPI.ObjectFile existingFile)
        {
            // With no match, the file is added under its incoming title. The extension is passed
            // as Path.GetExtension returns it, leading dot included, e.g. ".pdf".
            if (!existingFiles.Any())
                return new ObjectFileToAdd(file, Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName));
            if (existingFile is null)
                return new ObjectFileToAdd(file, Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName));

            switch (replaceBehaviour)
            {
                case DuplicateBehavior.Skip:
                case DuplicateBehavior.Overwrite:
                    return null;
                case DuplicateBehavior.CreateNew:
                    // This counts the existing files whose title contains the incoming title,
                    // case-sensitively, and the new title gets that count plus one. With "report"
                    // and "report-2" present, adding report.pdf counts 2 and yields "report-3". A
                    // title such as "old report" would also be counted.
                    var sameNameCount = existingFiles.Count(f => f.Title.Contains(Path.GetFileNameWithoutExtension(fileName)));
                    return new ObjectFileToAdd(file, $"{Path.GetFileNameWithoutExtension(fileName)}-{sameNameCount+1}", Path.GetExtension(fileName));
                default:
                    return null;
            }
        }
    }
}
