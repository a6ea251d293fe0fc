/*
 * Lists directory contents, strips invalid characters from file names, reads a file into memory,
 * swaps file extensions and turns wildcard filters into regular expression patterns; each method
 * stands alone and no state is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.Common.Helpers
{
    public static partial class FileHelpers
    {

        /// <summary>
        /// Returns only the immediate children, subdirectory names first and then file names,
        /// gathered into a list so the directory is read once, at call time.
        /// </summary>
        public static IEnumerable<string> GetFileAndFolderNames(this DirectoryInfo dir)
        {
            if (dir == null) throw new ArgumentNullException(nameof(dir));
            var directories = dir.GetDirectories().Where(fi => fi != null).Select(fi => fi.Name);
            var files = dir.GetFiles().Where(fi => fi != null).Select(fi => fi.Name);
            var all = new List<string>();
            all.AddRange(directories);
            all.AddRange(files);

            return all;
        }

        /// <summary>
        /// Same order and shape as the name listing, but with full paths.
        /// </summary>
        public static IEnumerable<string> GetFileAndFolderPaths(this DirectoryInfo dir)
        {
            if (dir == null) throw new ArgumentNullException(nameof(dir));
            var directories = dir.GetDirectories().Where(fi => fi != null).Select(fi => fi.FullName);
            var files = dir.GetFiles().Where(fi => fi != null).Select(fi => fi.FullName);
            var all = new List<string>();
            all.AddRange(directories);
            all.AddRange(files);

            return all;
        }

        public static string SanitizeFilename(this string filename)
        {
            // A name that is only whitespace is rejected too, though it is not null.
            if (string.IsNullOrWhiteSpace(filename)) throw new ArgumentNullException(nameof(filename));
            // Splitting on every invalid character and joining the pieces drops those characters,
            // so "a/b.txt" becomes "ab.txt"; the invalid set depends on the platform.
            return String.Concat(filename.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Read a file in a binary form
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Stream GetFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new Exception("Empty path.");
            if (!File.Exists(path)) throw new Exception($"File {path} not exist.");

            // The whole file is copied into memory, so the returned stream keeps no handle on the
            // file, but it costs memory equal to the file size.
            return new MemoryStream(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Substitute the extension of a file name given
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string ChangeExtension(this string srcFile, string ext)
        {
            if (srcFile == null) throw new ArgumentNullException(nameof(srcFile));
            if (ext == null) throw new ArgumentNullException(nameof(ext));
            // Remove dot because we adding them length.
            ext = ext.TrimStart(new char[] { '.' });

            // Only the text after the last dot is replaced: "report.tar.gz" with "zip" gives
            // "report.tar.zip", and "readme" gives "readme.zip".
            return (srcFile.Contains(".") ? srcFile.Substring(0, srcFile.LastIndexOf(".")) : srcFile) + "." + ext;
        }

        /// <summary>
        /// Substitute the extension of a file name given
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static FileInfo ChangeExtension(this FileInfo srcFile, string ext)
        {
            if (srcFile == null) throw new ArgumentNullException(nameof(srcFile));
            if (ext == null) throw new ArgumentNullException(nameof(ext));
            if (srcFile.Directory == null) throw new Exception("Invalid file info: directory is not set.");
            // Remove dot because we adding them length.
            ext = ext.TrimStart(new char[] { '.' });

            // Builds a new FileInfo in the same directory; nothing is renamed on disk.
            var newFileName = Path.GetFileNameWithoutExtension(srcFile.Name) + "." + ext;
            return new FileInfo(Path.Combine(srcFile.Directory.FullName, newFileName));
        }

        /// <summary>
        /// Create a regex from the filter pattern
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string WildcardToRegex(string pattern)
        {
            // Escape turns * and ? into \* and \?, which are then swapped for .* and ., and the
            // anchors force a whole-string match, so "*.txt" becomes "^.*\.txt$".
            return "^" + Regex.Escape(pattern).
            Replace("\\*", ".*").
            Replace("\\?", ".") + "$";
        }
    }
}
