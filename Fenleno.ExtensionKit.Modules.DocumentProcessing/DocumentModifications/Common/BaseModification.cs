/*
 * Base for document modifications that take a file either as a path or as a stream, plus static
 * helpers that download, add and create vault object files for merge operations. Each public
 * Execute validates its input and then calls the matching Modify overload. The path and stream
 * overloads of Modify call each other, so a subclass overrides one of them and the base version of
 * the other converts between a file on disk and an in-memory stream. Temporary files live in
 * UniqueTmpFileDownloadLocation directories that are removed on disposal, so bytes are read out
 * before each using block ends.
 */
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
    public abstract class BaseModification
    {
        /// <summary>
        /// Private logger used only for the download warnings in GetFile; Log below is the logger
        /// exposed to subclasses.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        protected static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly Configuration _config;
        public Configuration Config => _config;

        protected BaseModification(Configuration config)
        {
            if (config == null) throw new ArgumentNullException("config");
            _config = config;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null vault, object or object file, or for a blank
        /// file name. Overrides can add checks, and both Execute overloads run this before any
        /// modification.
        /// </summary>
        public virtual void Validate(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            if (vault == null) throw new ArgumentNullException("vault", "Vault cannot be null.");
            if (obj == null) throw new ArgumentNullException("obj", "Object to be modified cannot be null.");
            if (objFile == null) throw new ArgumentNullException("objFile", "File on object to be modified cannot be null.");
            if (string.IsNullOrWhiteSpace(file)) throw new ArgumentNullException("file", "File to be modified must exist.");
        }

        public string Execute(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles)
        {
            // Validation runs first, so a failing check stops the work before the file is touched.
            Validate(vault, obj, objFile, file);
            return Modify(vault, obj, objFile, file, out createdFiles);
        }

        protected virtual string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles)
        {
            // Modifications written on streams: the file is read into a stream and the result is written beside it.
            var docInfo = new Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file).TrimStart('.'));
            // The result may be the input stream itself (file left as it was, or rewritten in place as encryption does),
            // so the input is expandable and disposed only with it.
            var input = new MemoryStream();
            // The whole file is copied into memory and its handle closed, so the output can later
            // be written to the same path without a sharing conflict.
            using (var fs = File.OpenRead(file)) fs.CopyTo(input);
            input.Position = 0;
            Stream output = Modify(vault, obj, objFile, input, out createdObjectFiles, docInfo);
            // A null result means no modification output, so nothing is written and null is passed
            // back.
            if (output == null) { input.Dispose(); return null; }
            // The output sits beside the input. For "folder\report.docx" with NewExtension "pdf"
            // this is "folder\report.pdf"; with no new extension it is the input path itself,
            // which is overwritten.
            var outFile = Path.Combine(Path.GetDirectoryName(file), docInfo.Filename + "." + (docInfo.NewExtension ?? docInfo.Extension));
            using (input)
            using (output) { output.Position = 0; using (var fs = File.Create(outFile)) output.CopyTo(fs); }
            return outFile;
        }

        public Stream Execute(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo docInfo)
        {
            if (file == null) throw new ArgumentNullException("file", "File to be modified must exist.");
            // The name checked is the one the stream has now (a converted file carries its new extension).
            Validate(vault, obj, objFile, docInfo?.Filename + "." + (docInfo?.NewExtension ?? docInfo?.Extension));
            return Modify(vault, obj, objFile, file, out createdFiles, docInfo);
        }

        protected virtual Stream Modify(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdObjectFiles, Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo docInfo)
        {
            // Modifications written on file paths: the stream is written to a temporary file first.
            using (var tmp = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true })
            {
                // The temp file keeps the document's current name and extension so the path-based
                // modification sees the right file type. For example, Filename "offer" and
                // Extension "docx" give "offer.docx" in the temp directory.
                var path = Path.Combine(tmp.Directory.FullName, docInfo.Filename + "." + (docInfo.NewExtension ?? docInfo.Extension));
                // The stream is rewound first, since a caller may hand over a stream left at its
                // end.
                using (var fs = File.Create(path)) { file.Position = 0; file.CopyTo(fs); }
                var result = Modify(vault, obj, objFile, path, out createdObjectFiles);
                // Returning inside the using still disposes tmp, so the temp directory is cleaned
                // on this path too.
                if (result == null) return null;
                // The extension of the returned path becomes the new extension. A path
                // modification that writes "offer.pdf" from "offer.docx" therefore records "pdf"
                // for later steps and for the output name.
                docInfo.NewExtension = Path.GetExtension(result).TrimStart('.');
                // The bytes are loaded fully before the temp directory is deleted at the end of
                // the using block.
                return new MemoryStream(File.ReadAllBytes(result));
            }
        }

        #region MERGE MODIFICATION HELPERS

        /// <summary>
        /// Downloads each object file of the committed object and returns its bytes, optionally
        /// after convertFunc turns the downloaded path into another file path. Files that are null,
        /// have no file-system name, fail to download or are not found on disk are skipped, so the
        /// result can be shorter than the input and positions need not line up. Throws for a null
        /// object; a null or empty file list yields an empty list.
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
                    // Each file gets its own temp directory, deleted in the finally after its
                    // bytes are read, along with any converted file written there.
                    tempLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true };
                    var file = GetFile(committedObj, f, tempLocation);
                    if (string.IsNullOrWhiteSpace(file) || !File.Exists(file)) continue;

                    // A null from convertFunc falls back to the downloaded file.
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
        /// Downloads one object file into the given location and returns the local path. It returns
        /// null for a null file, for a blank file-system name, or for any exception, which is
        /// logged as a warning with the file name or title.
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

                // Without a download location the file goes to the process's current directory.
                var dir = downloadLocation?.Directory?.FullName ?? @".\";
                FileInfo download = new FileInfo(Path.Combine(dir, filename));
                var downloaded = objFile.Download(committedObj.Vault, download);
                return downloaded?.TargetFile?.FullName;
            }
            catch (Exception ex) { _logger.Warn(ex, $"Error getting file {filename ?? objFile.Title} for merge."); }

            return null;
        }

        /// <summary>
        /// Downloads committedFile and adds it under fileName to the checked-out object, then
        /// returns the new object file. Returns null when any input is missing, when no temp path
        /// or file name is available, or when no file with that title is found afterwards.
        /// </summary>
        protected static ObjectFile CreateObjectFile(Vault vault, ObjVerEx checkedOutObj, ObjectFile committedFile, string fileName, MergeMode mergeMode)
        {
            if (vault == null 
                || checkedOutObj == null
                || committedFile == null 
                || string.IsNullOrWhiteSpace(fileName)) return null;

            UniqueTmpFileDownloadLocation tempLocation = null;
            try
            {
                tempLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true };
                var dir = tempLocation.Directory?.FullName;
                var filename = committedFile.GetNameForFileSystem();

                if (string.IsNullOrWhiteSpace(dir) || string.IsNullOrWhiteSpace(filename)) return null;

                FileInfo download = new FileInfo(Path.Combine(dir, filename));
                var downloaded = committedFile.Download(vault, download);

                // A single-file object holds only one file, so for the two modes that add a file
                // to it the flag is cleared first. Other merge modes leave a single-file object as
                // it is.
                if (true.Equals(checkedOutObj.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject)?.TypedValue?.Value))
                {
                    switch (mergeMode)
                    {
                        case MergeMode.CreateNewFileOnSource:
                        case MergeMode.CreateNewObject:
                            vault.ObjectOperations.SetSingleFileObject(checkedOutObj.ObjVer, false);
                            break;
                    }
                }

                vault.ObjectFileOperations?.AddFile(checkedOutObj.ObjVer, fileName, committedFile.Extension, downloaded?.TargetFile?.FullName);
                var objFiles = checkedOutObj.Vault?.ObjectFileOperations?.GetFiles(checkedOutObj.ObjVer)?.Cast<ObjectFile>()?.ToList() ?? new List<ObjectFile>();

                // The lookup is by title, so when several files share that name the first one
                // listed is returned.
                return objFiles.FirstOrDefault(f => f?.Title == fileName);
            }
            finally
            {
                tempLocation?.Dispose();
            }
        }
        /// <summary>
        /// Adds the file to the (checked-out) source object, switching a single-file object to a
        /// multi-file one first, and returns the new object file found by title.
        /// </summary>
        public static ObjectFile AddObjectFileToExisting(ObjVerEx sourceObject, ObjectFile objectFile, Fenleno.ExtensionKit.Common.VaultModifications.ObjectFileToAdd file)
        {
            // Returns null for a missing object or for a file without a stream.
            if (sourceObject == null || file?.File == null) return null;
            var vault = sourceObject.Vault;
            using (var tempLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true })
            {
                var path = WriteToTemp(tempLocation, file);
                if (true.Equals(sourceObject.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject)?.TypedValue?.Value))
                    vault.ObjectOperations.SetSingleFileObject(sourceObject.ObjVer, false);
                var fileVer = vault.ObjectFileOperations.AddFile(sourceObject.ObjVer, file.Title, file.Extension, path);
                // Matching on the ID of the added file version picks the new file even if another
                // file shares its title.
                return vault.ObjectFileOperations.GetFiles(sourceObject.ObjVer)?.Cast<ObjectFile>()
                    .FirstOrDefault(f => f?.ID == fileVer?.ID);
            }
        }

        /// <summary>
        /// Creates and checks in a new object of the given type with the properties and files.
        /// </summary>
        public static ObjVerEx CreateNewObjectWithFiles(Vault vault, int type, PropertyValues props, IEnumerable<Fenleno.ExtensionKit.Common.VaultModifications.ObjectFileToAdd> files)
        {
            if (vault == null) throw new ArgumentNullException("vault");
            // Entries without a stream are dropped before the count is taken.
            var fileList = files?.Where(f => f?.File != null).ToList() ?? new List<Fenleno.ExtensionKit.Common.VaultModifications.ObjectFileToAdd>();
            using (var tempLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true })
            {
                var sourceFiles = new SourceObjectFiles();
                foreach (var f in fileList)
                    sourceFiles.AddFile(f.Title, f.Extension, WriteToTemp(tempLocation, f));
                // The object is single-file only when exactly one file remains; with none it is a
                // multi-file object without files. The files are uploaded here, before the temp
                // directory is removed.
                var created = vault.ObjectOperations.CreateNewObjectEx(type, props, sourceFiles, fileList.Count == 1, true);
                return new ObjVerEx(vault, created.ObjVer);
            }
        }

        /// <summary>
        /// Writes the file's stream to a GUID-named temp file with its extension, so files sharing
        /// a title never collide in one directory.
        /// </summary>
        private static string WriteToTemp(UniqueTmpFileDownloadLocation tempLocation, Fenleno.ExtensionKit.Common.VaultModifications.ObjectFileToAdd file)
        {
            var path = Path.Combine(tempLocation.Directory.FullName, Guid.NewGuid().ToString("N") + "." + file.Extension);
            // Seekable streams are rewound; others are copied from their current position.
            if (file.File.CanSeek) file.File.Position = 0;
            using (var fs = File.Create(path)) file.File.CopyTo(fs);
            return path;
        }
        #endregion MERGE MODIFICATION HELPERS
    }
}
