/*
 * Applies a document modification to an object's matching files when a state-based rule fires,
 * then checks the object back in with a version label. ExecuteAction checks the object out and
 * pairs each editable file with its committed copy by file GUID. It then calls ExecuteActionOnFile
 * for each pair, which downloads the committed copy, runs ExecuteModifications and uploads the
 * result over the editable file. Derived classes supply the modification by overriding the
 * path-based or the stream-based ExecuteModifications, and can use the PDF conversion and restore
 * helpers at the bottom.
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
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Txt;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// Base for the module's concrete actions; the concrete class name becomes the version label
    /// written on each version this action checks in.
    /// </summary>
    public abstract class StateAction : Fenleno.ExtensionKit.Common.StateAction<StateBasedRule>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Together with VersionLabelPropertyDefId, used only by GetVersionLabel to find or create
        /// the label item and write it to the object.
        /// </summary>
        private const int VersionLabelsValueListId = 3;
        private const int VersionLabelPropertyDefId = 29;

        private readonly Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Configuration _config;
        private readonly IEnumerable<string> _filenameWildcards;
        private readonly Impersonation _impersonation;

        /// <summary>
        /// Path-based entry point called by ExecuteActionOnFile; it returns the path of the
        /// modified file, or null to leave the vault file untouched. Example: for
        /// "C:\tmp\report.docx", docInfo starts as ("report", "docx"); if the stream overload sets
        /// NewExtension to "pdf", the result is written to "C:\tmp\report.pdf".
        /// </summary>
        protected virtual string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle, out List<MFilesAPI.PropertyValue> propertyValues)
        {
            // Actions written on streams: the file is read into a stream and the result is written beside it.
            var docInfo = new Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file).TrimStart('.'));
            // The result may be the input stream itself (file left as it was, or rewritten in place as encryption does),
            // so the input is expandable and disposed only with it.
            var input = new MemoryStream();
            // The whole file is copied into memory first, so the output path may equal the input
            // path without reading from a file that is being overwritten.
            using (var fs = File.OpenRead(file)) fs.CopyTo(input);
            input.Position = 0;
            Stream output = ExecuteModifications(vault, obj, objFile, input, out createdFiles, out newTitle, out propertyValues, docInfo);
            // A null stream means no modification applies, so nothing is written and the caller
            // skips the upload.
            if (output == null) { input.Dispose(); return null; }
            var outFile = Path.Combine(Path.GetDirectoryName(file), docInfo.Filename + "." + (docInfo.NewExtension ?? docInfo.Extension));
            using (input)
            using (output) { output.Position = 0; using (var fs = File.Create(outFile)) output.CopyTo(fs); }
            return outFile;
        }

        /// <summary>
        /// Derived classes must override this or the path-based overload; otherwise the exception
        /// is caught and logged as a warning by ExecuteActionOnFile and the file stays unchanged.
        /// </summary>
        protected virtual Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, out string newTitle, out List<MFilesAPI.PropertyValue> propertyValues, Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo docInfo)
            => throw new NotSupportedException(GetType().Name + " works on files.");

        public Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Configuration Config => _config;
        public IEnumerable<string> FilenameWildcards => _filenameWildcards;
        public Impersonation Impersonation => _impersonation;
        /// <summary>
        /// Gives each subclass its own label name, and so its own value list item.
        /// </summary>
        protected string Label => this.GetType().Name ?? "";

        /// <summary>
        /// Config is required and checked here; impersonation may be null, in which case
        /// last-modification info is left as the vault sets it.
        /// </summary>
        protected StateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards, Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Configuration config)
        {
            _filenameWildcards = filenameWildcards;
            _config = config ?? throw new ArgumentNullException(nameof(config));

            _impersonation = impersonation;
        }

        /// <summary>
        /// Returns the new checked-in version, or the current version when nothing matched or
        /// checkout failed, or null when any argument is null.
        /// </summary>
        public override ObjVer ExecuteAction(StateBasedRule rule, ObjID objId, Vault vault)
        {
            ObjVer result = default;
            // The rule name and criticality are pushed into the NLog scope, so every log line in
            // this block carries them until the scope is disposed.
            using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || objId == null || vault == null)
                {
                    return null;
                }

                Logger.Trace("Rule executing {Action} on object {Obj}.", this.GetType().Name, objId.TryGetObjIDString());

                var currentObjVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false, false, false);
                var obj = new ObjVerEx(vault, currentObjVer);

                Logger.Trace("Modifying object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

                // Committed files of the latest version are listed first; they are the source that
                // gets downloaded, while the checked-out copies below are the targets of the
                // upload.
                var files = obj.Vault
                        ?.ObjectFileOperations
                        ?.GetFiles(obj.ObjVer)
                        ?.Cast<ObjectFile>()
                        .Where(f => ObjectHelpers.FilenameMatchesWildcard(obj, f, _filenameWildcards))
                        .ToList();
                if (files == null) files = new List<ObjectFile>();

                // With no matching files the object is never checked out and no label is added.
                if (!files.Any())
                {
                    Logger.Trace("There are no files for modification on object {Obj}, version {ObjVer}.", objId.TryGetObjIDString(), obj.TryGetObjVerString());
                    return result = obj.ObjVer;
                }

                // If checkout fails the action ends without changing the object and returns the
                // unchanged version.
                var checkedOutDocumentObjectVersion = vault.ObjectOperations?.CheckOut(obj.ObjVer?.ObjID);
                if (checkedOutDocumentObjectVersion == null)
                {
                    return result = obj.ObjVer;
                }

                var objCheckedOut = new ObjVerEx(vault, checkedOutDocumentObjectVersion);

                // The checked-out version lists the same files by GUID; only these editable copies
                // can be overwritten during the event handler.
                var filesForModification = objCheckedOut.Vault
                        ?.ObjectFileOperations
                        ?.GetFilesForModificationInEventHandler(objCheckedOut.ObjVer)
                        ?.Cast<ObjectFile>()
                        .Where(f => ObjectHelpers.FilenameMatchesWildcard(objCheckedOut, f, _filenameWildcards))
                        .ToList();
                if (filesForModification == null) filesForModification = new List<ObjectFile>();

                // The impersonated user is resolved from the object as it was before checkout and
                // is written as the modifier right after checkout.
                var lastModifiedBy = Impersonation?.GetUser(obj);
                if (Impersonation != null && lastModifiedBy != null)
                {
                    vault.ObjectPropertyOperations?.SetLastModificationInfoAdmin(checkedOutDocumentObjectVersion?.ObjVer, true, 
                        lastModifiedBy.Value, false, lastModifiedBy.Value);
                }

                List<MFilesAPI.PropertyValue> propertyValues = new List<MFilesAPI.PropertyValue>();

                foreach (var fileForModification in filesForModification)
                {
                    if (fileForModification == null) continue;
                    // Pairing by FileGUID links each editable file to the committed copy whose
                    // content is downloaded; a file added only to the checked-out version finds no
                    // match.
                    var committedFile = files
                        .FirstOrDefault(f => f?.FileGUID == fileForModification.FileGUID);

                    // Values from every processed file are collected in propertyValues. A file with
                    // no committed counterpart gets a null committedFile, and ExecuteActionOnFile
                    // skips it.
                    ExecuteActionOnFile(vault, checkedOutDocumentObjectVersion.ObjVer, committedFile, fileForModification, out var createdFiles, out var filePropertyValues);
                    if (filePropertyValues != null) propertyValues.AddRange(filePropertyValues);
                }

                // The property values from all files are written one by one to the checked-out
                // version, so if two files return the same property, the later file's value wins.
                if (propertyValues != null && propertyValues.Any())
                {
                    foreach (var propertyValue in propertyValues)
                    {
                        vault.ObjectPropertyOperations?.SetProperty(checkedOutDocumentObjectVersion.ObjVer, propertyValue);
                    }
                }

                // The label is written on every run, whether or not any file was actually
                // modified.
                var versionPropertyValue = GetVersionLabel(vault);
                vault.ObjectPropertyOperations?.SetProperty(checkedOutDocumentObjectVersion.ObjVer, versionPropertyValue);

                // Written again after all file and property writes, immediately before check-in,
                // so the checked-in version records the impersonated user.
                if (Impersonation != null && lastModifiedBy != null)
                {
                    vault.ObjectPropertyOperations?.SetLastModificationInfoAdmin(checkedOutDocumentObjectVersion.ObjVer, true,
                        lastModifiedBy.Value, false, lastModifiedBy.Value);
                }

                var objVer = vault.ObjectOperations.CheckIn(checkedOutDocumentObjectVersion.ObjVer)?.ObjVer;
                Logger.Info("Rule executed {Action} on object {Obj}, version {ObjVer}.", this.GetType().Name, objId.TryGetObjIDString(), objVer != null ? objVer.TryGetObjVerString() : null);
                return result = objVer;
            }
        }

        /// <summary>
        /// Looks up the value list item whose name equals Label, creating it if absent, and wraps
        /// it in a single-item multi-select lookup for the version label property. If neither
        /// lookup nor creation gives an item, the property gets an empty value.
        /// </summary>
        protected PropertyValue GetVersionLabel(Vault vault)
        {
            var labelName = Label;

            var valueList = vault?.ValueListItemOperations?.GetValueListItems(VersionLabelsValueListId, true, MFExternalDBRefreshType.MFExternalDBRefreshTypeNone)
                ?.Cast<ValueListItem>().ToList();

            var valueListItem = valueList?.FirstOrDefault(l => l != null && l.Name == labelName);
            // A missing item is added once; later runs of the same class find it by name.
            if (valueListItem == null && vault != null)
            {
                valueListItem = vault.ValueListItemOperations?.AddValueListItem(VersionLabelsValueListId, new ValueListItem
                {
                    Name = labelName
                }, false);
            }

            TypedValue typedValue = new TypedValue();

            if (valueListItem == null)
            {
                typedValue = Fenleno.VAF.Helpers.Extensions.TypedValue.TypedValueCreate.CreateEmptyTypedValue(MFDataType.MFDatatypeMultiSelectLookup);
            }
            else
            {
                var lookups = new Lookups();
                // Index -1 appends the lookup, so the value holds just this one item.
                lookups.Add(-1, new Lookup()
                {
                    Item = valueListItem.ID
                });

                typedValue.SetValueToMultiSelectLookup(lookups);
            }

            var pv = new PropertyValue();
            pv.PropertyDef = VersionLabelPropertyDefId;
            pv.Value = typedValue;
            return pv;
        }

        /// <summary>
        /// Handles one file pair; failures inside are caught and logged, so one bad file never
        /// stops the loop in ExecuteAction or the check-in. The out values start empty, so callers
        /// can use them even after an early return.
        /// </summary>
        public virtual void ExecuteActionOnFile(Vault vault, ObjVer obj, ObjectFile committedFile, ObjectFile fileForModification, out ObjectFile[] createdFiles, out List<MFilesAPI.PropertyValue> propertyValues)
        {
            createdFiles = Array.Empty<ObjectFile>();
            string newTitle = null;
            propertyValues = new List<MFilesAPI.PropertyValue>();
            try
            {
                // A null committedFile, from an editable file with no committed counterpart, ends
                // here with no change.
                if (vault == null || obj == null || committedFile == null || fileForModification == null)
                {
                    return;
                }

                // Extensions are normalised before comparison; for example ".DOCX" becomes "docx".
                // A null extension becomes empty, and it passes only if the allowed set contains
                // the empty string or the set is null.
                var fileExtension = committedFile.Extension?.TrimStart('.').ToLower();
                if (fileExtension ==  null) fileExtension = string.Empty;

                // A null set of allowed extensions means no extension filter is applied.
                if (DocumentProcessingModule.AllowedFileExtensions != null && DocumentProcessingModule.AllowedFileExtensions.Contains(fileExtension) == false)
                {
                    Logger.Trace("File type of file {File} not supported.", committedFile.GetNameForFileSystem());
                    return;
                }

                // The temporary directory is removed on disposal, so the modification and the
                // upload must both finish inside this block.
                using (var downloadLocation = new UniqueTmpFileDownloadLocation() { CleanDirectoryOnDisposal = true })
                {
                    if (DownloadCommittedFile(vault, committedFile, downloadLocation, out var file) == false)
                    {
                        return;
                    }

                    // The returned path may differ from the downloaded one, such as a new name or
                    // extension after conversion; an empty result means no upload.
                    file = ExecuteModifications(vault, obj, committedFile, file, out createdFiles, out newTitle, out propertyValues);

                    if (string.IsNullOrWhiteSpace(file))
                    {
                        return;
                    }

                    UploadModifiedFile(vault, obj, fileForModification, file, newTitle);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error executing modifications on file {File} on object {Obj}, version {ObjVer}.",
                    committedFile?.GetNameForFileSystem(),
                    obj?.TryGetObjIDString(),
                    obj?.TryGetObjVerString());
            }
        }

        /// <summary>
        /// Overwrites the editable file's content with the modified file, then renames it when a
        /// new title is given or when the name or extension differs.
        /// </summary>
        private static void UploadModifiedFile(Vault vault, ObjVer obj, ObjectFile fileForModification, string modifiedFile, string newTitle)
        {
            if (vault == null || obj == null || fileForModification == null || modifiedFile == null)
            {
                return;
            }
            using (FileStream source = System.IO.File.OpenRead(modifiedFile))
            using (var destination = new MFilesAPI.Extensions.FileUploadStream(fileForModification.FileVer, obj.ObjID, vault, true))
            {
                // Content is committed when the upload stream is disposed at the end of this
                // block, before any rename.
                destination.AutomaticallyCommitOnDisposal = true;

                source.CopyTo(destination);
            }

            var modifiedFileInfo = new FileInfo(modifiedFile);
            var extension = modifiedFileInfo.Extension.TrimStart('.').ToLower();

            // An explicit new title replaces the file title; the extension always follows the
            // uploaded file.
            if (string.IsNullOrWhiteSpace(newTitle) == false)
            {
                vault.ObjectFileOperations?.RenameFile(obj, fileForModification.FileVer, newTitle, extension, true);
            }
            else
            {
                // Without a new title the existing title is kept and only the extension is brought
                // in line. Example: uploading "report.pdf" over a file titled "report" with
                // extension "docx" renames it to "report" with extension "pdf".
                var title = Path.GetFileNameWithoutExtension(modifiedFileInfo.Name);
                if (fileForModification.Title != title || fileForModification.Extension != extension)
                {
                    vault.ObjectFileOperations?.RenameFile(obj, fileForModification.FileVer, fileForModification.Title, extension, true);
                }
            }
        }

        /// <summary>
        /// Downloads the committed file into the given temporary directory under its file-system
        /// name and returns false when the directory, name or resulting path is missing.
        /// </summary>
        public static bool DownloadCommittedFile(Vault vault, ObjectFile committedFile, UniqueTmpFileDownloadLocation downloadLocation, out string file)
        {
            file = null;

            var downloadDir = downloadLocation?.Directory?.FullName;
            var filename = committedFile?.GetNameForFileSystem();
            if (string.IsNullOrWhiteSpace(downloadDir) || string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            var downloadedFile = committedFile.Download(vault, new FileInfo(Path.Combine(downloadDir, filename)));

            file = downloadedFile?.TargetFile?.FullName;

            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses a converter by the file's extension; a PDF is returned unchanged, and any
        /// extension not listed falls to the common converter. The converters' out values are
        /// discarded.
        /// </summary>
        protected string ConvertToPdf(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return null;
            }

            var extension = new FileInfo(file).Extension.TrimStart('.').ToLower();

            switch (extension)
            {
                case "pdf":
                    return file;
                case "docx":
                case "doc":
                    return new Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx.ConvertToPdfModification(Config).Execute(vault, obj, objFile, file, out _);
                case "xlsx":
                case "xls":
                    return new Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx.ConvertToPdfModification(Config).Execute(vault, obj, objFile, file, out _);
                case "txt":
                    return new Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Txt.ConvertToPdfModification(Config).Execute(vault, obj, objFile, file, out _);
                default:
                    return new Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common.ConvertToPdfModification(Config).Execute(vault, obj, objFile, file, out _);
            }
        }

        /// <summary>
        /// Stream wrapper around the path-based conversion: it writes the stream to a temporary
        /// file named from docInfo and converts it. On success it sets NewExtension to "pdf", so
        /// the path-based ExecuteModifications writes a .pdf file.
        /// </summary>
        protected Stream ConvertToPdf(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo docInfo)
        {
            using (var tmp = new UniqueTmpFileDownloadLocation() { CleanDirectoryOnDisposal = true })
            {
                var path = Path.Combine(tmp.Directory.FullName, docInfo.Filename + "." + (docInfo.NewExtension ?? docInfo.Extension));
                // The position is reset first, because the caller may have read the stream
                // already.
                using (var fs = File.Create(path)) { file.Position = 0; file.CopyTo(fs); }
                var pdf = ConvertToPdf(vault, obj, objFile, path);
                if (pdf == null) return null;
                docInfo.NewExtension = "pdf";
                // The PDF is read fully into memory because the temporary directory and its files
                // are deleted when this using block ends.
                return new MemoryStream(File.ReadAllBytes(pdf));
            }
        }

        /// <summary>
        /// Only PDF files are handed to the undo modification; any other extension is returned as
        /// it is, and missing inputs give null.
        /// </summary>
        protected string UndoConvertToPdf(Vault vault, ObjVer obj, ObjectFile objFile, string file, IEnumerable<string> originalFilenameWildcards, string labeledWith = null)
        {
            if (vault == null || obj == null || objFile == null || string.IsNullOrWhiteSpace(file))
            {
                return null;
            }

            var extension = new FileInfo(file).Extension.TrimStart('.').ToLower();

            if (extension != "pdf")
            {
                return file;
            }
            return new Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf.UndoConvertToPdfModification(originalFilenameWildcards, Config).Execute(vault, obj, objFile, file, out _);
        }
        /// <summary>
        /// Passes labeledWith to the restore modification along with the original filename
        /// wildcards, and returns that modification's resulting path.
        /// </summary>
        protected string RestoreOriginal(Vault vault, ObjVer obj, ObjectFile objFile, string file, IEnumerable<string> originalFilenameWildcards, string labeledWith = null)
        {
            return new Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf.RestoreOriginalModification(originalFilenameWildcards, Config, labeledWith).Execute(vault, obj, objFile, file, out _);
        }
    }
}
