/*
 * Works out the file list an object version should end up with under a chosen file update
 * behavior, without writing anything to the vault. TryUpdateObjectFiles picks one of four private
 * strategies, which build the list from the object's current files (read through MFFileHelper),
 * the incoming files, or both. Files count as the same when title and extension match ignoring
 * case. The returned flag tells whether the list differs in intent from leaving the object as it
 * is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Implementation of extension
    /// methods.
    /// </summary>
    public static class FileUpdateBehaviorExtensions
    {
        #region Extension methods for object file updates

        /// <summary>
        /// Update object's files by input and update behavior.
        /// </summary>
        /// <param name="obj">Object version where to update files.</param>
        /// <param name="newFiles">List of files to update.</param>
        /// <param name="fileUpdateBehavior">File update behavior.</param>
        /// <param name="updatedObjectFiles">Updated object files list.</param>
        /// <returns>True if updates were made.</returns>
        public static bool TryUpdateObjectFiles(
            this ObjVerEx obj,
            SourceObjectFiles newFiles,
            FileUpdateBehavior fileUpdateBehavior,
            out List<SourceObjectFile> updatedObjectFiles
        )
        {
            // Gives the out parameter a value before the switch.
            updatedObjectFiles = null;
            switch (fileUpdateBehavior)
            {
                case FileUpdateBehavior.DoNotUpdate: return DoNotUpdate(obj, out updatedObjectFiles);
                case FileUpdateBehavior.Append: return Append(obj, newFiles, out updatedObjectFiles);
                case FileUpdateBehavior.AppendAndReplace: return AppendAndReplace(obj, newFiles, out updatedObjectFiles);
                case FileUpdateBehavior.Overwrite: return Overwrite(newFiles, out updatedObjectFiles);
                // Enum values not handled above end up here instead of quietly returning false.
                default: throw new ArgumentOutOfRangeException(nameof(fileUpdateBehavior), fileUpdateBehavior, "Unsupported file update behavior.");
            }
        }

        private static bool DoNotUpdate(
            ObjVerEx obj,
            out List<SourceObjectFile> updatedObjectFiles
        )
        {
            // Returns the current files unchanged, so the flag is false and a null conversion
            // result becomes an empty list.
            updatedObjectFiles = MFFileHelper.ObjectFilesToSourceFiles(obj.Vault, obj)?.Cast<SourceObjectFile>().ToList() ?? new List<SourceObjectFile>();
            return false;
        }

        private static bool Append(
            ObjVerEx obj,
            SourceObjectFiles newFiles,
            out List<SourceObjectFile> updatedObjectFiles
        )
        {
            updatedObjectFiles = MFFileHelper.ObjectFilesToSourceFiles(obj.Vault, obj)?.Cast<SourceObjectFile>().ToList() ?? new List<SourceObjectFile>();
            var updatesMade = false;
            // A null newFiles gives an empty loop, so the result is just the current files and
            // false.
            foreach (SourceObjectFile newFile in newFiles?.Cast<SourceObjectFile>().ToList() ?? new List<SourceObjectFile>())
            {
                // Each new file is checked only against the object's current files, not against
                // new files added earlier in this loop. So a new "Report.PDF" is skipped when
                // "report.pdf" already exists.
                if ((MFFileHelper.ObjectFilesToSourceFiles(obj.Vault, obj)?.Cast<SourceObjectFile>().FirstOrDefault<SourceObjectFile>(f => f.Title.ToLower() == newFile.Title.ToLower() && f.Extension.ToLower() == newFile.Extension.ToLower())) == null)
                {
                    updatesMade = true;
                    updatedObjectFiles.Add(newFile);
                }
            }

            return updatesMade;
        }

        //Keeps append behavior and replaces old files with new files.
        private static bool AppendAndReplace(
            ObjVerEx obj,
            SourceObjectFiles newFiles,
            out List<SourceObjectFile> updatedObjectFiles
        )
        {
            // New files go first, so on a name clash the new file wins. For example, existing
            // a.pdf and b.txt with new A.PDF gives A.PDF then b.txt.
            updatedObjectFiles = newFiles?.Cast<SourceObjectFile>().ToList() ?? new List<SourceObjectFile>();
            // The flag is true whenever any new file is given, even if it only replaces an
            // existing one.
            var updatesMade = updatedObjectFiles.Any<SourceObjectFile>();
            foreach (SourceObjectFile oldFile in MFFileHelper.ObjectFilesToSourceFiles(obj.Vault, obj))
            {
                if (updatedObjectFiles.FirstOrDefault<SourceObjectFile>(f => f.Title.ToLower() == oldFile.Title.ToLower() && f.Extension.ToLower() == oldFile.Extension.ToLower()) == null)
                {
                    updatedObjectFiles.Add(oldFile);
                }
            }

            return updatesMade;
        }

        private static bool Overwrite(
            SourceObjectFiles newFiles,
            out List<SourceObjectFile> updatedObjectFiles
        )
        {
            updatedObjectFiles = newFiles?.Cast<SourceObjectFile>().ToList() ?? new List<SourceObjectFile>();
            // Returns true even when newFiles is null or empty, which leaves the object with no
            // files.
            return true;
        }

        #endregion
    }
}
