// Stand-in for Aspose.Zip: shared helpers of the archive stand-ins (collecting the files of a folder
// as entries, safe extraction paths, extraction of rar/7z/tar through the served SharpCompress package).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Aspose.Zip
{
    internal sealed partial class PendingEntry
    {
        public PendingEntry(string name, string sourcePath) { Name = name; SourcePath = sourcePath; }
        public string Name { get; }          // path inside the archive, '/' separated
        public string SourcePath { get; }    // file on disk, null for a directory entry
        public bool IsDirectory => SourcePath == null;
    }

    internal static partial class ArchiveHelpers
    {
        /// <summary>The files (and folders) under <paramref name="directory"/> as entries, optionally under the folder's own name.</summary>
        public static IEnumerable<PendingEntry> Collect(DirectoryInfo directory, bool includeRootDirectory)
        {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            if (!directory.Exists) throw new DirectoryNotFoundException("Directory not found: " + directory.FullName);
            var prefix = includeRootDirectory ? directory.Name + "/" : string.Empty;
            if (includeRootDirectory) yield return new PendingEntry(prefix, null);
            var root = directory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var sub in directory.EnumerateDirectories("*", SearchOption.AllDirectories).OrderBy(d => d.FullName, StringComparer.Ordinal))
                yield return new PendingEntry(prefix + Relative(root, sub.FullName) + "/", null);
            foreach (var file in directory.EnumerateFiles("*", SearchOption.AllDirectories).OrderBy(f => f.FullName, StringComparer.Ordinal))
                yield return new PendingEntry(prefix + Relative(root, file.FullName), file.FullName);
        }

        static string Relative(string root, string path)
            => path.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/').Replace(Path.AltDirectorySeparatorChar, '/');

        /// <summary>Full target path of an entry, refusing names that would leave the target folder.</summary>
        public static string TargetPath(string directory, string entryName)
        {
            var root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var relative = entryName.Replace('\\', '/').TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            var full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(root, StringComparison.Ordinal) && full + Path.DirectorySeparatorChar != root)
                throw new InvalidDataException("Archive entry '" + entryName + "' points outside the target directory.");
            return full;
        }

        /// <summary>Extracts every entry of a rar, 7z, tar (or zip) file with SharpCompress.</summary>
        public static void ExtractWithSharpCompress(string archivePath, string directory, string password, ArchiveType expected)
        {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            Directory.CreateDirectory(directory);
            var options = new ReaderOptions { Password = string.IsNullOrEmpty(password) ? null : password };
            using (var archive = ArchiveFactory.Open(archivePath, options))
            {
                if (archive.Type != expected)
                    throw new InvalidDataException($"'{archivePath}' is a {archive.Type} archive, not {expected}.");
                foreach (var entry in archive.Entries)
                {
                    var target = TargetPath(directory, entry.Key ?? string.Empty);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var output = File.Create(target))
                        entry.WriteTo(output, null);
                    if (entry.LastModifiedTime.HasValue)
                        File.SetLastWriteTime(target, entry.LastModifiedTime.Value);
                }
            }
        }
    }
}
