/*
 * Compares the file list of an object version with that of its previous version and reports each
 * difference as a FileChange tagged with FileManipulationAction flags. Files are matched by
 * FileVer.ID. An ID found only in the old list is Removed, and one found only in the new list is
 * Added. An ID in both lists may gain ContentUpdated, RenamedOrTitleChanged or both. The file
 * triggers call GetChanges and filter the result by flag.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// These are bit flags, so one change can combine values; for example, a new file version that
    /// is also retitled carries 4 | 8 = 12.
    /// </summary>
    public enum FileManipulationAction
    {
        None = 0,
        Added = 1 << 0,
        Removed = 1 << 1,
        ContentUpdated = 1 << 2,
        RenamedOrTitleChanged = 1 << 3
    }

    public sealed class FileChange
    {
        public MFilesAPI.ObjectFile OldFile { get; set; }
        public MFilesAPI.ObjectFile NewFile { get; set; }
        public FileManipulationAction Action { get; set; }
    }

    public static class FileManipulationDetector
    {
        /// <summary>
        /// Returns an empty list when there is no object or no previous version, so a first version
        /// never reports Added files. Removed entries come first, then Added, then modified, each
        /// in file-list order. ToDictionary throws if two files in one version share a FileVer.ID.
        /// </summary>
        public static IList<FileChange> GetChanges(ObjVerEx current)
        {
            if (current == null || current.PreviousVersion == null)
                return new List<FileChange>();

            var oldFiles = SafeFiles(current.PreviousVersion).ToList();
            var newFiles = SafeFiles(current).ToList();

            var oldById = oldFiles.Where(f => f?.FileVer != null)
                                  .ToDictionary(f => f.FileVer.ID, f => f);
            var newById = newFiles.Where(f => f?.FileVer != null)
                                  .ToDictionary(f => f.FileVer.ID, f => f);

            var result = new List<FileChange>();

            foreach (var o in oldFiles)
            {
                if (o?.FileVer == null) continue;
                if (!newById.ContainsKey(o.FileVer.ID))
                    result.Add(new FileChange { OldFile = o, NewFile = null, Action = FileManipulationAction.Removed });
            }

            foreach (var n in newFiles)
            {
                if (n?.FileVer == null) continue;
                if (!oldById.ContainsKey(n.FileVer.ID))
                    result.Add(new FileChange { OldFile = null, NewFile = n, Action = FileManipulationAction.Added });
            }

            foreach (var n in newFiles)
            {
                if (n?.FileVer == null) continue;

                if (!oldById.TryGetValue(n.FileVer.ID, out var o)) continue;

                var action = FileManipulationAction.None;
                if (o.FileVer.Version != n.FileVer.Version)
                    action |= FileManipulationAction.ContentUpdated;

                // Titles compare case-insensitively with null treated as empty, so going from
                // "Report" to "REPORT" counts as no change.
                if (!string.Equals(o.Title ?? "", n.Title ?? "", StringComparison.OrdinalIgnoreCase))
                    action |= FileManipulationAction.RenamedOrTitleChanged;

                if (action != FileManipulationAction.None)
                    result.Add(new FileChange { OldFile = o, NewFile = n, Action = action });
            }

            return result;
        }

        /// <summary>
        /// Yields nothing when the object, its Info or its Files is null, so callers can enumerate
        /// the result without checks.
        /// </summary>
        private static IEnumerable<MFilesAPI.ObjectFile> SafeFiles(ObjVerEx ovx)
        {
            var files = ovx?.Info?.Files;
            return files == null ? Enumerable.Empty<MFilesAPI.ObjectFile>() : files.Cast<MFilesAPI.ObjectFile>();
        }
    }
}
