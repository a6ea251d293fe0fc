/*
 * Replaces a working file with the file as it stood in an earlier "original" version of the
 * object. Modify calls GetOriginalObjectFile, which picks a version through
 * GetVersionWithOriginalFile. That method tries a label-based search first, then
 * GetNewestNonPdfObjVersion, and finally falls back to the current version. If the original's
 * filename matches the configured wildcards, its content is downloaded next to the working file
 * with the original's extension, and the new path is returned. Otherwise the input path is
 * returned unchanged.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class RestoreOriginalModification : BasePdfModification
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();


        private IEnumerable<string> _originalFilenameWildcards;
        private string _labeledWith;

        public IEnumerable<string> OriginalFilenameWildcards
        {
            get => _originalFilenameWildcards;
            set => _originalFilenameWildcards = value;
        }

	    public string LabeledWith
	    {
		    get => _labeledWith;
		    set => _labeledWith = value;
	    }

        public RestoreOriginalModification(IEnumerable<string> originalFilenameWildcards, Configuration config, string labeledWith = null)
			: base(config)
		{
            this.LabeledWith = labeledWith;
			this.OriginalFilenameWildcards = originalFilenameWildcards;
		}

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles)
        {
            // Always empty; the restored file is reported only through the returned path.
            createdFiles = new ObjectFile[0];

            ObjectFile originalObjFile;
            ObjVerEx currentObject;

            currentObject = new ObjVerEx(vault, obj);
            // This yields null when an argument is null, or when the chosen version has no file
            // with this ID; both cases end in the exception below.
            originalObjFile = GetOriginalObjectFile(vault, obj, objFile, currentObject, LabeledWith);
            if (originalObjFile == null)
                throw new Exception("Unable to fetch original of file '" + file + "' on object " + obj.TryGetObjVerString() + ".");
            // When the helper reports no wildcard match, nothing is downloaded and the caller
            // keeps the input path.
            if (!ObjectHelpers.FilenameMatchesWildcard(currentObject, originalObjFile, OriginalFilenameWildcards))
                return file;
            if (new FileInfo(file).Directory == null)
                throw new Exception("Unable to get directory information for file '" + file + "'.");

            // The new file goes in the working file's directory under the current object file's
            // name, and its extension is then switched to the original's, so a PDF working file
            // can turn into, for example, a .docx path.
            var path = Path.Combine(new FileInfo(file).Directory.FullName, objFile.GetNameForFileSystem());
            var newFile = new FileInfo(path).ChangeExtension(originalObjFile.Extension);

            // Streams the original content from the vault into the new file; File.Create
            // overwrites any existing file at that path.
            using (var fileStream = new MFilesAPI.Extensions.FileDownloadStream(originalObjFile, vault))
            using (FileStream output = File.Create(newFile.FullName))
            {
                fileStream.CopyTo(output);
                output.Close();
            }

            Log.Trace("Restored file {File} on object {Obj}, version {ObjVer}.", originalObjFile.GetNameForFileSystem(), obj.TryGetObjIDString(), obj.TryGetObjVerString());

            // The returned path usually differs from the input path, because the extension
            // changes.
            return newFile.FullName;
        }

        private ObjectFile GetOriginalObjectFile(Vault vault, ObjVer obj, ObjectFile objFile, ObjVerEx current, string labeledWith = null)
        {
            // Check if the objectfile is not the real original one then try to go to the previous version with labels
            ObjectFile originalObjectFile = objFile;
	        if (vault == null || obj == null || originalObjectFile == null || current == null)
                return null;

            var originalVersion = GetVersionWithOriginalFile(current, originalObjectFile, labeledWith);
            if (originalVersion == null)
                throw new Exception("Unable to fetch object " + obj.TryGetObjIDString() + " version  with original of file '" + originalObjectFile.Title + "'.");

            // If the chosen version is the one being processed, the given ObjectFile is already
            // the original and the vault is not queried again.
            if (originalVersion.Version == obj.Version)
            {
                Log.Trace("Current version ({ObjVer}) of object {Obj} contains original version of '{File}'.",
                    obj.TryGetObjVerString(), obj.TryGetObjIDString(), originalObjectFile.Title);
                return originalObjectFile;
            }

            // Otherwise the files of the older version are listed and matched by file ID, not by
            // title; FirstOrDefault gives null when that ID is absent.
            var objectFiles = vault.ObjectFileOperations.GetFiles(originalVersion.ObjVer);
            var newFiles = objectFiles?.Cast<ObjectFile>();
            if (newFiles == null)
                throw new Exception(
                    $"Unable to fetch original of file '{originalObjectFile.Title}' from object {obj.TryGetObjVerString()}, version {originalVersion.Version}.");

            return newFiles.FirstOrDefault(f => f.ID == originalObjectFile.ID);
        }


        /// <summary>
        /// With both arguments set, the result is never null, because the current version is the
        /// last resort after the labels and the fallback.
        /// </summary>
        private ObjVerEx GetVersionWithOriginalFile(ObjVerEx obj, ObjectFile objFile, string labeledWith = null)
        {
	        if (obj == null || objFile == null)
		        return null;

	        // try to get original label
	        var originalVersion = GetOriginalVersionFromLabels(obj, objFile, labeledWith);
	        if (originalVersion != null)
	        {
		        Log.Trace("Original version of file {File} is: {Version}.", objFile.Title, originalVersion.Version);
		        return originalVersion;
	        }


	        // fallback
	        var originalWithoutLabel = GetNewestNonPdfObjVersion(obj, objFile);
	        if (originalWithoutLabel != null)
	        {
		        Log.Trace("Fallback original version of file {File} is: {Version}.", objFile.Title, originalWithoutLabel.Version);
		        return originalWithoutLabel;
	        }

            return obj;
        }

        /// <summary>
        /// Starts from the latest version labeled "RestoreOriginalStateAction" that contains the
        /// file, then looks for the next version labeled with labeledWith that also contains it,
        /// and returns the version just before that one. Example: if the search starts at version 3
        /// and the next labeled version found is 6, version 5 is returned.
        /// </summary>
        private static ObjVerEx GetOriginalVersionFromLabels(ObjVerEx obj, ObjectFile objFile, string labeledWith)
        {
            if (obj == null || objFile == null)
                return null;

            // find first version with file and label
            var version = obj.GetLatestLabeledVersion("RestoreOriginalStateAction", ver => ver.VersionContainsFile(objFile));
			// Without that label, the search starts at the earliest version holding the file.
			if (version == null)
				version = obj.GeFirstVersion(ver => ver.VersionContainsFile(objFile));


			Log.Trace("Looking for original of file {File} from version onwards: {Version}.", objFile.Title, version?.Version);

            // return last version before next version with file+label
            ObjVerEx nextLabeledVersion = version != null ? version.GeNextLabeledVersion(labeledWith, ver => ver.VersionContainsFile(objFile)) : null;
            Log.Trace("Next labeled version of file {File} is: {Version}.", objFile.Title, nextLabeledVersion?.Version);

            // Null when there is no starting version or no next labeled version, which sends the
            // caller to its fallback.
            return nextLabeledVersion?.PreviousVersion;
        }
    }
}
