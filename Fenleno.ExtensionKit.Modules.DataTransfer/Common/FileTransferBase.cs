/*
 * Finds what is waiting for import in a configured folder by matching names against the settings'
 * ImportRegexExpression, in one of two layouts. GetFilesForImport and GetObjectsForImport are the
 * public entry points. Each checks the folder, then dispatches on DataTransferFolderStructure to a
 * Flat variant, which scans file names in the folder itself, or to a Hierarchy variant, which
 * scans the names of its subdirectories. All listing and name extraction go through the
 * FileSystemConnection built in the constructor. Results are HashSets, so repeated keys collapse
 * and enumeration order is not guaranteed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

using NLog;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    /// <summary>
    /// T is constrained with new() so the constructor can create a default settings instance when
    /// none is passed.
    /// </summary>
    public abstract class FileTransferBase<T> where T : FileTransportSettings, new()
    {
        #region Fields

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly FileSystemConnection connection;

        private readonly string folder;

        private readonly T settings;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Throws only on a null folder. An empty or whitespace folder is accepted here and is
        /// rejected with a DataTransferException by each import query.
        /// </summary>
        protected FileTransferBase(string folder, T fileTransportSettings = null)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder), "Folder not set.");

            this.folder = folder;

            // After this line the settings field is never null, so the public Settings property
            // always returns an instance.
            this.settings = fileTransportSettings ?? new T();

            this.connection = new FileSystemConnection(folder, fileTransportSettings);
        }

        #endregion Constructors

        #region Properties

        protected FileSystemConnection Connection => this.connection;

        protected string Folder => this.folder;

        public T Settings => this.settings;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Removes each listed path through the connection. A null array does nothing and null or
        /// empty entries are skipped, so callers can pass optional paths directly.
        /// </summary>
        protected void Delete(params string[] paths)
        {
            if (paths == null)
                return;

            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                if (string.IsNullOrEmpty(path) == false)
                    this.Connection?.Delete(path);
            }
        }

        /// <summary>
        /// Returns the part of each name that the import regex matched, not the full path. In Flat
        /// mode these are file names without extension; in Hierarchy mode they are whole
        /// subdirectory names. Any other enum value throws.
        /// </summary>
        public IEnumerable<string> GetFilesForImport(DataTransferFolderStructure folderStructure)
        {
            if (string.IsNullOrWhiteSpace(this.Folder))
                throw new DataTransferException($"Folder not set.");

            switch (folderStructure)
            {
                case DataTransferFolderStructure.Hierarchy:
                    return this.GetFilesForImportFromHierarchy();
                case DataTransferFolderStructure.Flat:
                    return this.GetFilesForImportFromFlat();
                default:
                    throw new DataTransferException($"Invalid folder structure type.");
            }
        }

        /// <summary>
        /// Returns object keys. In Flat mode these are the prefixes in front of each metadata file
        /// name; in Hierarchy mode they are the names of matching subdirectories that contain a
        /// metadata file of the given format.
        /// </summary>
        public IEnumerable<string> GetObjectsForImport(DataTransferFolderStructure folderStructure, MetadataFormat metadataFileFormat)
        {
            if (string.IsNullOrWhiteSpace(this.Folder))
                throw new DataTransferException($"Folder not set.");

            switch (folderStructure)
            {
                case DataTransferFolderStructure.Hierarchy:
                    return this.GetObjectsForImportFromHierarchy(metadataFileFormat);
                case DataTransferFolderStructure.Flat:
                    return this.GetObjectsForImportFromFlat(metadataFileFormat);
                default:
                    throw new DataTransferException($"Invalid folder structure type.");
            }
        }

        private IEnumerable<string> GetObjectsForImportFromFlat(MetadataFormat metadataFileFormat)
        {
            if (string.IsNullOrWhiteSpace(this.Folder))
                throw new DataTransferException($"Folder not set.");

            if (this.Connection == null)
                throw new DataTransferException("Connection not initialized.");

            IEnumerable<string> directoryFiles = this.Connection.GetDirectoryFiles(this.Folder);
            List<string> files = directoryFiles?.ToList();

            if (files == null)
                files = new List<string>();

            string metadataFileNameWithFormat = "metadata." + metadataFileFormat.ToString().ToLower();

            // Only entries ending with metadata.<format>, where the format is the enum name
            // lowercased, are kept; the comparison is case-sensitive.
            IEnumerable<string> filteredFiles = files.Where(f => f != null && f.EndsWith(metadataFileNameWithFormat));

            string prefixFileNameSeparator = this.Settings?.PrefixFileNameSeparator ?? string.Empty;
            // The import regex is followed by a lookahead for the escaped separator plus metadata
            // file name, so the match is the prefix alone. Example: regex \d+, separator _ and a
            // format value named Json give \d+(?=_metadata\.json), and file 1234_metadata.json
            // yields 1234. A null separator becomes empty.
            string pattern = this.Settings?.ImportRegexExpression + $"(?={Regex.Escape(prefixFileNameSeparator + metadataFileNameWithFormat)})";
            Regex regEx = new Regex(pattern);

            HashSet<string> matches = new HashSet<string>();

            foreach (string file in filteredFiles)
            {
                if (string.IsNullOrWhiteSpace(file))
                    continue;

                // Matching runs on the file name with its extension, because the lookahead needs
                // the metadata.<format> suffix.
                string fileName = this.Connection.GetFileName(file);

                if (string.IsNullOrWhiteSpace(fileName))
                    continue;

                bool isMatch = regEx.IsMatch(fileName);
                string match = isMatch ? regEx.Match(fileName).Value : null;

                // Doubled braces in the interpolated strings produce single braces, which NLog
                // treats as named placeholders filled from fileName, pattern and match.
                logger.Trace(isMatch ? $"Name {{FileName}} matches regex {{Regex}} with match {{Match}}." : $"Name {{FileName}} does not match regex {{Regex}}.", fileName, pattern, match);

                if (regEx.IsMatch(fileName))
                {
                    // Several metadata files with the same prefix collapse into one entry.
                    matches.Add(match);
                }
            }

            return matches;
        }

        private IEnumerable<string> GetFilesForImportFromFlat()
        {
            if (string.IsNullOrWhiteSpace(this.Folder))
                throw new DataTransferException($"Folder not set.");

            if (this.Connection == null)
                throw new DataTransferException("Connection not initialized.");

            if (string.IsNullOrWhiteSpace(this.Settings?.ImportRegexExpression))
                throw new DataTransferException($"Import regex not configured.");

            IEnumerable<string> directoryFiles = this.Connection.GetDirectoryFiles(this.Folder);
            List<string> files = directoryFiles?.ToList();

            // An empty or missing listing returns an empty set instead of throwing.
            if (files == null || !files.Any())
            {
                logger.Trace("No files found for import in folder {Folder}", this.Folder);
                return new HashSet<string>();
            }

            string prefixFileNameSeparator = this.Settings?.PrefixFileNameSeparator;
            // With a separator, the lookahead stops the match just before it; without one, the raw
            // regex is used. Example: regex [A-Z]+\d+ with separator _ turns the name AB12_data
            // into AB12. The pattern is not anchored, so a match may start anywhere in the name.
            string pattern = string.IsNullOrWhiteSpace(prefixFileNameSeparator) ? this.Settings.ImportRegexExpression : this.Settings.ImportRegexExpression + $"(?={Regex.Escape(prefixFileNameSeparator)})";
            Regex regEx = new Regex(pattern);
            logger.Trace("Matching files for import using regex pattern {ImportRegexPattern}", pattern);

            HashSet<string> matches = new HashSet<string>();

            foreach (string file in files)
            {
                // Extensions are stripped before matching. A null name becomes empty and is still
                // tested.
                string fileName = this.Connection.GetFileNameWithoutExtension(file) ?? string.Empty;

                bool isMatch = regEx.IsMatch(fileName);
                string match = isMatch ? regEx.Match(fileName).Value : null;

                logger.Trace(isMatch ? $"Name {{FileName}} matches regex {{Regex}} with match {{Match}}." : $"Name {{FileName}} does not match regex {{Regex}}.", fileName, pattern, match);

                if (regEx.IsMatch(fileName))
                {
                    // Files sharing a prefix, such as AB12_data and AB12_meta, produce one entry.
                    matches.Add(match);
                }
            }

            return matches;
        }

        /// <summary>
        /// Keeps a subdirectory whose name fully matches the import regex only if the connection
        /// finds a file named separator plus metadata.&lt;format&gt; in it, for example
        /// _metadata.json for separator _.
        /// </summary>
        private IEnumerable<string> GetObjectsForImportFromHierarchy(MetadataFormat metadataFileFormat)
        {
            HashSet<string> hierarchyDirectories = this.GetHierarchyDirectories();

            List<string> hierarchyDirectoriesList = hierarchyDirectories?.ToList();

            HashSet<string> objectHierarchyPaths = new HashSet<string>();

            if (hierarchyDirectoriesList == null)
                return objectHierarchyPaths;

            foreach (string hierarchyDirectory in hierarchyDirectoriesList)
            {
                if (string.IsNullOrWhiteSpace(hierarchyDirectory))
                    continue;

                if (this.Connection == null)
                    throw new DataTransferException("Connection not initialized.");

                string prefixFileNameSeparator = this.Settings?.PrefixFileNameSeparator ?? string.Empty;
                string metadataFile = prefixFileNameSeparator + "metadata." + metadataFileFormat.ToString().ToLower();

                if (string.IsNullOrWhiteSpace(metadataFile))
                {
                    if (this.Connection.GetDirectoryFiles(hierarchyDirectory)?.Any() != true)
                        continue;
                }
                else
                {
                    if (this.Connection.GetDirectoryFiles(hierarchyDirectory, metadataFile)?.Any() != true)
                        continue;
                }

                // Adds the value GetDirectoryName returns for the directory, which is the same
                // value GetHierarchyDirectories matched, rather than the listed path.
                objectHierarchyPaths.Add(this.Connection.GetDirectoryName(hierarchyDirectory));
            }

            return objectHierarchyPaths;
        }

        private IEnumerable<string> GetFilesForImportFromHierarchy()
        {
            if (string.IsNullOrWhiteSpace(this.Folder))
                throw new DataTransferException($"Folder not set.");

            if (this.Connection == null)
                throw new DataTransferException("Connection not initialized.");

            if (string.IsNullOrWhiteSpace(this.Settings?.ImportRegexExpression))
                throw new DataTransferException($"Import regex not configured.");

            // Anchoring makes the regex match the whole directory name. For example, \d{4} becomes
            // ^\d{4}$, so 1234 matches and 1234a does not; each added match is therefore a
            // complete name.
            string pattern = GetRegexPattern();

            if (pattern == null)
                throw new DataTransferException($"Import regex not configured properly.");

            Regex regEx = new Regex(pattern);
            HashSet<string> matches = new HashSet<string>();

            IEnumerable<string> directories = this.Connection?.GetDirectories(this.Folder);

            if (directories == null)
                directories = new List<string>();

            foreach (string directory in directories)
            {
                if (string.IsNullOrWhiteSpace(directory))
                    continue;

                string filename = this.Connection?.GetDirectoryName(directory);

                if (string.IsNullOrWhiteSpace(filename))
                    continue;

                bool isMatch = regEx.IsMatch(filename);
                string match = isMatch ? regEx.Match(filename).Value : null;

                logger.Trace(isMatch ? $"Name {{FileName}} matches regex {{Regex}} with match {{Match}}." : $"Name {{FileName}} does not match regex {{Regex}}.", filename, pattern, match);

                if (regEx.IsMatch(filename))
                {
                    matches.Add(match);
                }
            }

            return matches;
        }

        /// <summary>
        /// Wraps the import regex in ^ and $ wherever they are missing and returns null only when
        /// no regex is configured. A pattern that already starts with ^ or ends with $ is left as
        /// it is on that side.
        /// </summary>
        private string GetRegexPattern()
        {
            string pattern = this.Settings?.ImportRegexExpression;

            if (pattern != null)
            {
                string anchoredPattern = pattern;

                if (anchoredPattern != null)
                {
                    if (!anchoredPattern.StartsWith("^"))
                        anchoredPattern = $"^{anchoredPattern}";
                }

                if (anchoredPattern != null && !anchoredPattern.EndsWith("$"))
                    anchoredPattern = anchoredPattern + "$";

                pattern = anchoredPattern;
            }

            return pattern;
        }

        /// <summary>
        /// Applies the same anchoring as GetRegexPattern inline. Unlike
        /// GetFilesForImportFromHierarchy, it collects the directory entries as listed by the
        /// connection rather than their names, so GetObjectsForImportFromHierarchy can look for
        /// files inside them.
        /// </summary>
        private HashSet<string> GetHierarchyDirectories()
        {
            if (string.IsNullOrWhiteSpace(this.Folder))
                throw new DataTransferException($"Folder not set.");

            if (this.Connection == null)
                throw new DataTransferException("Connection not initialized.");

            if (string.IsNullOrWhiteSpace(this.Settings?.ImportRegexExpression))
                throw new DataTransferException($"Import regex not configured.");

            string pattern = this.Settings.ImportRegexExpression;

            if (!pattern.StartsWith("^"))
                pattern = $"^{pattern}";

            if (!pattern.EndsWith("$"))
                pattern = pattern + "$";

            Regex regEx = new Regex(pattern);
            HashSet<string> matches = new HashSet<string>();

            IEnumerable<string> directories = this.Connection.GetDirectories(this.Folder);

            if (directories == null)
                directories = new List<string>();

            foreach (string directory in directories)
            {
                if (string.IsNullOrWhiteSpace(directory))
                    continue;

                string filename = this.Connection.GetDirectoryName(directory);

                if (string.IsNullOrWhiteSpace(filename))
                    continue;

                if (regEx.IsMatch(filename))
                {
                    matches.Add(directory);
                }
            }

            return matches;
        }

        #endregion Methods
    }
}
