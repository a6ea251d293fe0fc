using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common
{
    /// <summary>
    /// Base for a step that changes one file of a vault object; callers go through Execute so that
    /// Validate always runs before Modify.
    /// </summary>
    public abstract class BaseModification
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly Configuration _config;
        public Configuration Config => _config;

        protected BaseModification(Configuration config)
        {
            if (config == null) throw new ArgumentNullException("config");
            _config = config;
        }

        /// <summary>
        /// Rejects a null vault, object or object file, and a file path that is null, empty or
        /// whitespace. Overrides can add checks but should keep these.
        /// </summary>
        public virtual void Validate(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            if (vault == null) throw new ArgumentNullException("vault", "Vault cannot be null.");
            if (obj == null) throw new ArgumentNullException("obj", "Object to be modified cannot be null.");
            if (objFile == null) throw new ArgumentNullException("objFile", "File on object to be modified cannot be null.");
            if (string.IsNullOrWhiteSpace(file)) throw new ArgumentNullException("file", "File to be modified must exist.");
        }

        /// <summary>
        /// Returns the path of the modified file and gives any files added to the object through
        /// createdFiles.
        /// </summary>
        public string Execute(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles)
        {
            Validate(vault, obj, objFile, file);
            return Modify(vault, obj, objFile, file, out createdFiles);
        }

        protected abstract string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles);

        #region MERGE MODIFICATION HELPERS

        /// <summary>
        /// Downloads each object file, runs the optional convertFunc on the local path and returns
        /// the bytes in input order. A null or empty list gives an empty result; files that fail to
        /// download are skipped, so the result can be shorter than the input.
        /// </summary>
        public static IEnumerable<byte[]> GetFiles(ObjVerEx committedObj, IEnumerable<ObjectFile> files, Func<string, string> convertFunc = null)
        {
            if (committedObj == null) throw new ArgumentNullException("committedObj", "Source object is null or empty.");

            var source = files?.ToList();
            if (source == null || !source.Any()) return new List<byte[]>();

            var fileBytes = new List<byte[]>();
            foreach (var f in source)
            {
                UniqueTmpFileDownloadLocation tempLocation = null;
                try
                {
                    // Each file gets its own temporary directory, emptied on disposal, so the
                    // bytes must be read before the finally block runs.
                    tempLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true };
                    var file = GetFile(committedObj, f, tempLocation);
                    if (string.IsNullOrWhiteSpace(file) || !File.Exists(file)) continue;

                    // A convertFunc that returns null leaves the downloaded path as it is.
                    file = convertFunc?.Invoke(file) ?? file;
                    fileBytes.Add(File.ReadAllBytes(file));
                }
                finally
                {
                    tempLocation?.Dispose();
                }
            }
            return fileBytes;
        }

        /// <summary>
        /// Returns the local path of the downloaded file, or null when the file is null, has no
        /// file-system name or fails to download. Failures are logged as warnings and not thrown.
        /// </summary>
        private static string GetFile(ObjVerEx committedObj, ObjectFile objFile, UniqueTmpFileDownloadLocation downloadLocation)
        {
            if (committedObj == null) throw new ArgumentNullException("committedObj", "Source object is null or empty.");

            if (objFile == null) return null;

            string filename = null;
            try
            {
                filename = objFile.GetNameForFileSystem();
                if (string.IsNullOrWhiteSpace(filename)) return null;

                // Without a download location the file goes to the current working directory.
                var dir = downloadLocation?.Directory?.FullName ?? @".\";
                FileInfo download = new FileInfo(Path.Combine(dir, filename));
                var downloaded = objFile.Download(committedObj.Vault, download);
                return downloaded?.TargetFile?.FullName;
            }
            catch (Exception ex) { _logger.Warn(ex, $"Error getting file {filename ?? objFile.Title} for merge."); }

            return null;
        }

        /// <summary>
        /// Copies committedFile onto the checked-out object under fileName and returns the new
        /// object file found by that title. Returns null when any input is missing or no temporary
        /// path can be built.
        /// </summary>
        protected static ObjectFile CreateObjectFile(Vault vault, ObjVerEx checkedOutObj, ObjectFile committedFile, string fileName, MergeMode mergeMode)
        {
            var name = fileName;

            if (vault == null 
                || checkedOutObj == null
                || committedFile == null 
                || string.IsNullOrWhiteSpace(name)) return null;

            UniqueTmpFileDownloadLocation tempLocation = null;
            try
            {
                tempLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true };
                var dir = tempLocation.Directory?.FullName;
                var filename = committedFile.GetNameForFileSystem();

                if (string.IsNullOrWhiteSpace(dir) || string.IsNullOrWhiteSpace(filename)) return null;

                FileInfo download = new FileInfo(Path.Combine(dir, filename));
                var downloaded = committedFile.Download(vault, download);

                // A single-file object cannot take a second file, so in these merge modes it is
                // switched to a multi-file object before adding.
                if (checkedOutObj.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject).GetValue<bool>())
                {
                    switch (mergeMode)
                    {
                        case MergeMode.CreateNewFileOnSource:
                        case MergeMode.CreateNewObject:
                            vault.ObjectOperations.SetSingleFileObject(checkedOutObj.ObjVer, false);
                            break;
                    }
                }

                vault.ObjectFileOperations?.AddFile(checkedOutObj.ObjVer, name, committedFile.Extension, downloaded?.TargetFile?.FullName);
                var objFiles = checkedOutObj.Vault?.ObjectFileOperations?.GetFiles(checkedOutObj.ObjVer)?.Cast<ObjectFile>()?.ToList() ?? new List<ObjectFile>();

                // Matched by title, so if the object already had a file with this name the first
                // match is returned, which may not be the new one.
                return objFiles.FirstOrDefault(f => f?.Title == name);
            }
            finally
            {
                tempLocation?.Dispose();
            }
        }
        #endregion MERGE MODIFICATION HELPERS
    }
}
