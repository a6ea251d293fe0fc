/*
 * Merges extra PDF documents into a vault object's file according to a merge configuration. Modify
 * chooses the target by merge mode. It either rewrites the local working file in place, or creates
 * a new object file, downloads it to a temporary folder, merges into it and uploads it back. Merge
 * applies the page-position inserts first, on the untouched source, and then the start and end
 * inserts on the resulting bytes, so configured page numbers refer to the original document's
 * pages. Files to insert come from the configured objects, exclude the file being modified, and
 * are converted to PDF before concatenation.
 */
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Common;
using MFilesAPI.Extensions;
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
	public class MergeDocsModification : BasePdfModification
	{
		/// <summary>
		/// Holds the merge entries and the merge mode that Modify reads; a null value or an empty
		/// entry list leaves the file unchanged.
		/// </summary>
		public MergeDocumentsSettingsConfig MergeConfig
		{
			get;
			set;
		}

		public MergeDocsModification(MergeDocumentsSettingsConfig mergeDocsConfigs, Config.Configuration config) : base(config)
		{
			this.MergeConfig = mergeDocsConfigs;
		}

		/// <summary>
		/// Returns the working file's path, or null when any input is missing; createdObjectFiles
		/// stays empty unless a new-file mode ran. Any exception, including the one for an unknown
		/// mode, is rethrown wrapped in a MergeException naming the file and object version.
		/// </summary>
		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles)
		{
			createdObjectFiles = new ObjectFile[0];
			if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file))
				return null;
			try
			{
				if (MergeConfig?.Merge == null || !MergeConfig.Merge.Any())
					return file;

				ObjVerEx committedObj = new ObjVerEx(vault, obj);

				switch (MergeConfig.MergeMode)
				{
					// Both new-file modes share one path, and the mode is passed on to
					// CreateObjectFile. If MergeOnNewFile returns null early, the array holds a
					// single null element.
					case MergeMode.CreateNewFileOnSource:
					case MergeMode.CreateNewObject:
						var mergedFileInNewFile = MergeOnNewFile(vault, objFile, committedObj, MergeConfig);
						createdObjectFiles = new[] { mergedFileInNewFile };
						break;
					case MergeMode.AddToSourceFile:
						// The merged result overwrites the local file at this path, which Modify
						// then returns.
						Merge(file, objFile, committedObj, MergeConfig);

						break;
					default:
						throw new MergeException($"Unrecognized merge mode {MergeConfig.MergeMode}.");
				}

				return file;
			}
			catch (Exception ex)
			{
				throw new MergeException($"Error merging file {file} on object {obj.TryGetObjVerString()}.", ex);
			}
		}

		/// <summary>
		/// Returns the new object file after its content has been replaced by the merged PDF, or
		/// null if creation, the temporary folder, the file name or the download yields nothing.
		/// The temporary folder is set to be cleaned when the using block ends, after the upload.
		/// </summary>
		private static ObjectFile MergeOnNewFile(Vault vault, ObjectFile fileForModification, ObjVerEx obj, MergeDocumentsSettingsConfig mergeConfig)
		{
			if (fileForModification == null || obj == null || mergeConfig == null)
				return null;

			if (!(CreateObjectFile(vault, obj, fileForModification, mergeConfig.GetMergedFilename(obj, fileForModification.Title), mergeConfig.MergeMode) is ObjectFile createdObjectFile))
				return null;

			using (var fileDownloadLocation = new UniqueTmpFileDownloadLocation() { CleanDirectoryOnDisposal = true })
			{
				string dir = fileDownloadLocation.Directory?.FullName;
				string name = createdObjectFile.GetNameForFileSystem();

				if (string.IsNullOrWhiteSpace(dir) || string.IsNullOrWhiteSpace(name))
					return null;

				var file = new FileInfo(Path.Combine(dir, name));
				var downloadedFile = createdObjectFile.Download(vault, file);

				string sourcePath = downloadedFile?.TargetFile?.FullName;

				if (string.IsNullOrWhiteSpace(sourcePath))
					return null;

				// The merge reads and rewrites the downloaded copy, so the new file's own content
				// is the source that the inserts are added to.
				Merge(committedFile: sourcePath, fileForModification: fileForModification, obj: obj, mergeConfig: mergeConfig);

				using (var fileStream = System.IO.File.OpenRead(sourcePath))
				using (var fileUploader = new FileUploadStream(createdObjectFile.FileVer, obj.ObjID, vault, true) { AutomaticallyCommitOnDisposal = true })
				{
					fileStream.CopyTo(fileUploader);
				}

				return createdObjectFile;
			}
		}

		/// <summary>
		/// Rewrites the PDF at committedFile in place and returns without changes if the path, file
		/// or object is missing. Inserted files are looked up on the latest version of the object,
		/// not on the version passed in.
		/// </summary>
		private static void Merge(string committedFile, ObjectFile fileForModification, ObjVerEx obj, MergeDocumentsSettingsConfig mergeConfig)
		{
			if (string.IsNullOrWhiteSpace(committedFile) || fileForModification == null || obj == null)
				return;

			var vault = obj.Vault;
			var committedObj = vault?.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false, false, false);

			var committedObjEx = new ObjVerEx(obj.Vault, committedObj);
			var config = mergeConfig?.Merge?.ToList();

			if (config == null)
				config = new List<MergeConfig>();

			FileInfo f = new FileInfo(committedFile);
			Stream mergedDoc;
			// The source Document is disposed before anything is written back to the same path.
			// With no AfterPage entries the stream is null, and the original bytes are read from
			// disk instead.
			using (var sourceDocument = new Document(f.FullName))
				mergedDoc = InsertAfterPage(sourceDocument, config, committedObjEx, fileForModification);

			byte[] mergedDocPdf = mergedDoc?.ToByteArray() ?? File.ReadAllBytes(f.FullName);

			// Start and end inserts run after the page inserts, so an entry placed after page 2
			// still lands after the source's second page when documents are also added at the
			// start.
			mergedDocPdf = InsertOnStart(mergedDocPdf, config, committedObjEx, fileForModification);
			mergedDocPdf = InsertOnEnd(mergedDocPdf, config, committedObjEx, fileForModification);

			if (mergedDocPdf == null)
				return;

			using (var res = new MemoryStream(mergedDocPdf))
			{
				// Loading the bytes into a Document and saving it writes the final PDF over the
				// working file.
				new Document(res).Save(committedFile);
			}
		}

		/// <summary>
		/// Inserts new documents as parts of the source documents after the specified page.
		/// </summary>
		/// <param name="sourceDoc">Source document.</param>
		/// <param name="configurations">Merge config.</param>
		/// <param name="committedObj">Committed object.</param>
		/// <param name="originalFile">Original object file.</param>
		/// <returns>Merged with configurations given document.</returns>
		private static Stream InsertAfterPage(Document sourceDoc, List<MergeConfig> configurations, ObjVerEx committedObj, ObjectFile originalFile)
		{
			// Entries with the same page number are collected into one list in configuration
			// order. For example, entries for pages 2, 5 and 2 give {2: first and third entries'
			// files, 5: second entry's files}.
			var sortedConfigurations = configurations?.Where(m => m != null && m.InsertLocation == DocumentInsertLocation.AfterPage).ToList();

			if (sortedConfigurations == null || !sortedConfigurations.Any())
				return null;

			var documentParts = new Dictionary<int, IEnumerable<byte[]>>();

			foreach (var c in sortedConfigurations)
			{
				if (c != null)
				{
					var docsPerPage = documentParts.ContainsKey(c.InsertAfterPage)
						? documentParts[c.InsertAfterPage]?.ToList() ?? new List<byte[]>()
						: new List<byte[]>();

					docsPerPage.AddRange(GetFiles(committedObj, c, originalFile) ?? new List<byte[]>());

					documentParts[c.InsertAfterPage] = docsPerPage;
				}
			}

			return InsertAfterPage(sourceDoc, documentParts);
		}

		/// <summary>
		/// Returns null when there is nothing to insert or SplitAndMerge yields nothing; otherwise
		/// the ordered parts, minus null ones, are concatenated into a new MemoryStream.
		/// </summary>
		private static Stream InsertAfterPage(Document source, Dictionary<int, IEnumerable<byte[]>> newDocParts)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "Source document is null or empty.");

			if (newDocParts == null || !newDocParts.Any())
				return null;

			var splitted = SplitAndMerge(source, newDocParts);

			var array = splitted?.ToArray();

			if (array == null || !array.Any())
				return null;

			var dest = new List<Stream>();

			int counter = 0;
			byte[] f = null;

			while (counter < array.Length)
			{
				f = array[counter];

				if (f != null)
					dest.Add(new MemoryStream(f));

				counter++;
			}

			var result = new MemoryStream();

			new PdfFileEditor().Concatenate(dest.ToArray(), result);

			return result;
		}

		/// <summary>
		/// Interleaves source segments with insert groups by ascending page number. If the splitter
		/// returns segments S0, S1, S2 for keys 2 and 5, the output order is S0, files for 2, S1,
		/// files for 5, S2. With fewer segments than keys plus one, the remaining groups follow one
		/// another with no source pages between them; no segments at all gives null.
		/// </summary>
		private static IEnumerable<byte[]> SplitAndMerge(Document source, Dictionary<int, IEnumerable<byte[]>> newDocParts)
		{
			if (newDocParts == null)
				return null;

			List<byte[]> insertDocs = new List<byte[]>();

			var sourceParts = new DocumentPageSplitter(source).Split(newDocParts.Keys)?.ToArray() ?? new byte[0][];

			if (sourceParts.Length == 0)
				return null;

			insertDocs.Add(sourceParts[0]);

			var sorted = newDocParts.Keys.OrderBy(i => i).ToList();

			// Index of the next source segment to emit; segment 0 is already added before the
			// loop.
			int savedPagesCounter = 1;

			foreach (int i in sorted)
			{
				if (newDocParts.ContainsKey(i))
				{
					foreach (var part in newDocParts[i] ?? new List<byte[]>())
						insertDocs.Add(part);
				}

				if (sourceParts.Length > savedPagesCounter)
				{
					insertDocs.Add(sourceParts[savedPagesCounter]);
					savedPagesCounter++;
				}
			}

			return insertDocs;
		}

		/// <summary>
		/// Inserts new files in the start of the document with configuration settings.
		/// </summary>
		/// <param name="sourceDoc">Source PDF document.</param>
		/// <param name="committedObj">Committed object.</param>
		/// <param name="configurations">Merge config.</param>
		/// <returns>Merged document.</returns>
		private static byte[] InsertOnStart(byte[] sourceDoc, IEnumerable<MergeConfig> configurations, ObjVerEx committedObj,
			ObjectFile originalFile)
		{
			var sortedConfigurations = configurations?.Where(m => m != null && m.InsertLocation == DocumentInsertLocation.Start).ToList();

			if (sortedConfigurations == null || !sortedConfigurations.Any())
				return sourceDoc;

			var additionalDocs = new List<byte[]>();

			foreach (var md in sortedConfigurations)
				additionalDocs.AddRange(GetFiles(committedObj, md, originalFile) ?? new List<byte[]>());

			return InsertOnStart(sourceDoc, additionalDocs);
		}

		/// <summary>
		/// Concatenates the new parts, in order, ahead of the source. Null parts are dropped, and a
		/// null source throws.
		/// </summary>
		private static byte[] InsertOnStart(byte[] sourceDoc, IEnumerable<byte[]> newDocParts)
		{
			if (sourceDoc == null)
				throw new ArgumentNullException(nameof(sourceDoc), "Source document is null or empty.");

			var docs = newDocParts?.Where(i => i != null).Select(i => new MemoryStream(i)).ToList()
					   ?? new List<MemoryStream>();
			List<Stream> dest;

			dest = new List<Stream>();

			dest.AddRange(docs);
			dest.Add(new MemoryStream(sourceDoc));

			using (var final = new MemoryStream())
			{
				new PdfFileEditor().Concatenate(dest.ToArray(), final);

				return final.ToArray();
			}
		}

		/// <summary>
		/// Inserts new files in the end of the document with configuration settings.
		/// </summary>
		/// <param name="sourceDoc">Source PDF document.</param>
		/// <param name="committedObj">Committed object.</param>
		/// <param name="configurations">Merge config.</param>
		/// <returns>Merged document.</returns>
		private static byte[] InsertOnEnd(byte[] sourceDoc, IEnumerable<MergeConfig> configurations, ObjVerEx committedObj,
			ObjectFile originalFile)
		{
			var sortedConfigurations = configurations?.Where(m => m != null && m.InsertLocation == DocumentInsertLocation.End).ToList();

			if (sortedConfigurations == null || !sortedConfigurations.Any())
				return sourceDoc;

			var additionalDocs = new List<byte[]>();

			foreach (var md in sortedConfigurations)
				additionalDocs.AddRange(GetFiles(committedObj, md, originalFile) ?? new List<byte[]>());

			return InsertOnEnd(sourceDoc, additionalDocs);
		}

		/// <summary>
		/// Mirror of InsertOnStart: the source comes first, followed by the new parts in order.
		/// </summary>
		private static byte[] InsertOnEnd(byte[] sourceDoc, IEnumerable<byte[]> newDocParts)
		{
			if (sourceDoc == null)
				throw new ArgumentNullException(nameof(sourceDoc), "Source document is null or empty.");

			var docs = newDocParts?.Where(i => i != null).Select(i => new MemoryStream(i)).ToList()
					   ?? new List<MemoryStream>();
			List<Stream> dest;

			dest = new List<Stream>();
			dest.Add(new MemoryStream(sourceDoc));
			dest.AddRange(docs);

			using (var final = new MemoryStream())
			{
				new PdfFileEditor().Concatenate(dest.ToArray(), final);

				return final.ToArray();
			}
		}

		/// <summary>
		/// Gets the selected files as PDF byte arrays
		/// using selected object and file configuration,
		/// leaving out the original file.
		/// </summary>
		/// <param name="committedObj">Committed object.</param>
		/// <param name="mergeConfig">Merge configuration.</param>
		/// <param name="originalFile">Original object file.</param>
		/// <returns>Selected files converted to PDF.</returns>
		private static IEnumerable<byte[]> GetFiles(ObjVerEx committedObj, MergeConfig mergeConfig, ObjectFile originalFile)
		{
			// A missing file selection, or a null result from it, gives an empty list, so the
			// entry contributes nothing.
			var filesToExport = (mergeConfig?.File?.GetSelectedFilesFromMultipleObjects(committedObj)
								 ?? null)?.ToList()
								 ?? new List<ObjectFile>();

			// Dropping the file whose GUID matches the one being modified keeps a document from
			// being merged into itself when it is among the selected files.
			filesToExport = filesToExport.Where(f => f != null && f.FileGUID != originalFile?.FileGUID).ToList();

			// Each remaining file is converted to PDF through ConvertToPdfModification.FileToPdf.
			return BaseModification.GetFiles(committedObj, filesToExport, ConvertToPdfModification.FileToPdf);
		}
	}
}
