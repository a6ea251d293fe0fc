/*
 * Replaces the PDF being processed with the original copy of the same object file.
 * GetVersionWithOriginalFile picks the version that holds the original: first by labels, then the
 * latest non-PDF copy, and otherwise the current version. Modify matches that version's file by ID
 * and checks its name against OriginalFilenameWildcards. It then downloads it beside the working
 * file and returns the new path, or returns the input path unchanged when the wildcards do not
 * match.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Pdf
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using MFilesAPI;
	using MFilesAPI.Extensions;
	using MFiles.VAF.Common;
	using Serilog;
	using Fenleno.ExtensionKit.VAF.Common.Helpers;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
	using Fenleno.VAF.Helpers.Extensions;
	/// <summary>
	/// Fetches the original version of a file.
	/// </summary>
	public class RestoreOriginalModification : BasePdfModification
	{
		/// <summary>
		/// Wildcards that must match the original filename for it to be modified. Example: "*invoice*".
		/// </summary>
		public IEnumerable<string> OriginalFilenameWildcards
		{
			get;
			set;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="originalFilenameWildcards">Wildcards that must match the original filename for it to be modified. Example: "*invoice*".</param>
		/// <param name="config"></param>
		public RestoreOriginalModification(IEnumerable<string> originalFilenameWildcards, Configuration config) : base(config)
		{
			OriginalFilenameWildcards = originalFilenameWildcards;
		}

		/// <inheritdoc />
		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			ObjVerEx objEx = new ObjVerEx(vault, obj);

			var originalObjFile = GetOriginalObjectFile(vault, obj, objFile, objEx);

			if (originalObjFile == null)
			{
				throw new Exception("Unable to fetch original of file '" + file + "' on object " + obj.UniqueObjectID() + ".");
			}

			// The wildcards are matched against the original file, not the PDF being processed.
			if (!ObjectHelpers.FilenameMatchesWildcard(objEx, originalObjFile, OriginalFilenameWildcards))
			{
				return file;
			}

			var fileInfo = new FileInfo(file);

			if (fileInfo.Directory == null)
			{
				throw new Exception("Unable to get directory information for file '" + file + "'.");
			}

			// The name comes from the current file with the original's extension. For a current
			// file named "Report.pdf" whose original has extension "docx", the target is
			// "Report.docx" in the working folder.
			var newFile = new FileInfo(Path.Combine(fileInfo.Directory.FullName, objFile.GetNameForFileSystem())).ChangeExtension(originalObjFile.Extension);

			using (var original = new FileDownloadStream(originalObjFile, vault))
			using (var target = File.Create(newFile.FullName))
			{
				// Rewinding before CopyTo ensures the whole download is written; File.Create
				// truncates any file already at that path.
				original.Seek(0, SeekOrigin.Begin);

				original.CopyTo(target);

				target.Close();
			}

			Log.Verbose("Restored file {File} on object {Obj}.", originalObjFile.GetNameForFileSystem(), obj.UniqueObjectID());

			return newFile.FullName;
		}

		/// <summary>
		/// Reuses objFile when the chosen version is the one being processed. Otherwise it fetches
		/// that version's files and returns the one with objFile's ID, or null if there is none,
		/// which Modify reports as an error.
		/// </summary>
		private ObjectFile GetOriginalObjectFile(Vault vault, ObjVer obj, ObjectFile objFile, ObjVerEx current)
		{
			if (objFile == null || vault == null || obj == null || current == null)
			{
				return null;
			}

			var origObjFile = GetVersionWithOriginalFile(current, objFile);

			if (origObjFile == null)
			{
				throw new Exception("Unable to fetch object " + obj.UniqueObjectID() + " version  with original of file '" + objFile.Title + "'.");
			}

			if (origObjFile.Version == obj.Version)
			{
				Log.Verbose("Current version ({Ver}) of object {Obj} contains original of '{File}'.", obj.Version, obj.UniqueObjectID(), objFile.Title);

				return objFile;
			}

			var objectFiles = vault.ObjectFileOperations.GetFiles(origObjFile.ObjVer);

			var files = objectFiles?.Cast<ObjectFile>();

			if (files == null)
			{
				throw new Exception($"Unable to fetch original of file '{objFile.Title}' from object {obj.UniqueObjectID()}, version {origObjFile.Version}.");
			}

			return files.FirstOrDefault(f => f.ID == objFile.ID);
		}

		/// <summary>
		/// If neither search finds a version, it falls back to the current version, so it yields
		/// null only for null arguments.
		/// </summary>
		private ObjVerEx GetVersionWithOriginalFile(ObjVerEx obj, ObjectFile objFile)
		{
			if (obj == null || objFile == null)
			{
				return null;
			}

			var original = GetOriginalVersionFromLabels(obj, objFile);

			if (original != null)
			{
				Log.Verbose("Original version of file {File} is: {Version}.", objFile.Title, original.Version);

				return original;
			}

			var fallback = GetOriginalVersionFallback(obj, objFile);

			if (fallback != null)
			{
				Log.Verbose("Fallback original version of file {File} is: {Version}.", objFile.Title, fallback.Version);

				return fallback;
			}

			return obj;
		}

		/// <summary>
		/// Starts from the latest version labelled RestoreOriginalStateAction that contains the
		/// file, or else the first version containing it. It then asks GeNextLabeledVersion, with
		/// no label name, for a later version still containing the file and returns the version
		/// just before it. For example, a start at version 3 and a next labelled version 6 give
		/// version 5.
		/// </summary>
		private static ObjVerEx GetOriginalVersionFromLabels(ObjVerEx obj, ObjectFile objFile)
		{
			if (obj == null || objFile == null)
			{
				return null;
			}

			// Find the topmost version that has the file and where RestoreOriginalStateAction label exists.
			var origVersionWithLabel = obj.GetLatestLabeledVersion("RestoreOriginalStateAction", ver => ver.VersionContainsFile(objFile));

			if (origVersionWithLabel == null)
			{
				// Find the earliest version that has the file.
				origVersionWithLabel = obj.GeFirstVersion(ver => ver.VersionContainsFile(objFile));
			}

			Log.Verbose("Looking for original of file {File} from version onwards: {Version}.", objFile.Title, origVersionWithLabel?.Version);


			var nextLabeledVersion = origVersionWithLabel != null
				? origVersionWithLabel.GeNextLabeledVersion(null, ver => ver.VersionContainsFile(objFile))
				: null;

			Log.Verbose("Next labeled version of file {File} is: {Version}.", objFile.Title, nextLabeledVersion?.Version);

			if (nextLabeledVersion == null)
			{
				return null;
			}

			return nextLabeledVersion.PreviousVersion;
		}

		/// <summary>
		/// Walks back from the current version and returns the first version whose file with that
		/// ID is not a PDF. With versions 1 (docx), 2 (pdf) and 3 (pdf), it returns version 1; it
		/// returns null if no such version exists.
		/// </summary>
		private static ObjVerEx GetOriginalVersionFallback(ObjVerEx obj, ObjectFile objFile)
		{
			if (obj == null || objFile == null)
			{
				return null;
			}

			var current = obj;

			while (current != null)
			{
				var file = VersionFile(current, objFile.ID);

				// The extension is lower-cased and stripped of a leading dot, so "PDF" and ".pdf"
				// both count as PDF, while a null extension counts as non-PDF.
				if (file != null && file.Extension?.ToLower().TrimStart('.') != "pdf")
				{
					return current;
				}

				current = current.PreviousVersion;
			}

			return current;
		}

		/// <summary>
		/// Yields null when the version, its vault or a file with that ID is missing.
		/// </summary>
		private static ObjectFile VersionFile(ObjVerEx ver, int fileID)
		{
			var objectFiles = ver?.Vault?.ObjectFileOperations?.GetFiles(ver.ObjVer);

			var files = objectFiles?.Cast<ObjectFile>().ToList();

			return (files?.FirstOrDefault(f => f?.ID == fileID));
		}
	}
}
