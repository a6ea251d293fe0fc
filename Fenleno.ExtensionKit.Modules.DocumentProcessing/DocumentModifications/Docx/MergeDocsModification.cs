/*
 * Merges other Word documents into a vault object's DOCX file with Aspose.Words. It either
 * rewrites the processed file in place or fills a newly created object file with the merged
 * result. Modify picks the path from the merge mode, and Merge loads the document and runs three
 * passes in a fixed order: insertions after given pages, then at the start, then at the end. Each
 * pass returns a fresh document that feeds the next. Documents to insert come from the latest
 * committed object version, excluding the file being processed, and the result is saved back to
 * the path that was loaded.
 */
using Aspose.Words;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Word;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class MergeDocsModification : BaseDocxModification
    {
        /// <summary>
        /// Holds the merge mode and the list of merge entries; an empty or missing list makes
        /// Modify a no-op.
        /// </summary>
        public MergeDocumentsSettingsConfig MergeConfig { get; set; }

        public MergeDocsModification(MergeDocumentsSettingsConfig mergeConfig, Config.Configuration config) : base(config)
        {
            MergeConfig = mergeConfig;
        }

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles)
        {
            // Set first so callers get an empty array, not null, on every early return.
            createdFiles = new ObjectFile[] { };

            // Missing inputs yield null rather than the file path.
            if (vault == null || obj == null || objFile == null || string.IsNullOrWhiteSpace(file))
            {
                return null;
            }

            try
            {
                // Without any merge entries the file path comes back untouched.
                if (MergeConfig?.Merge == null || !MergeConfig.Merge.Any())
                {
                    return file;
                }

                var objEx = new ObjVerEx(vault, obj);

                switch (MergeConfig.MergeMode)
                {
                    // Edits the local file at the given path in place, so createdFiles stays
                    // empty.
                    case MergeMode.AddToSourceFile:
                        Merge(file, objFile, objEx, MergeConfig);
                        break;
                    // Both modes share one path; the mode itself is passed on to CreateObjectFile,
                    // which decides where the new file goes.
                    case MergeMode.CreateNewFileOnSource:
                    case MergeMode.CreateNewObject:
                        var createdMergedFile = MergeOnNewFile(vault, objFile, objEx, MergeConfig);
                        createdFiles = new[] { createdMergedFile };
                        break;
                    default:
                        throw new Exception($"Unrecognized merge mode {MergeConfig.MergeMode}.");
                }

                // Every mode returns the same path; only in AddToSourceFile has its content
                // changed.
                return file;
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the unrecognized-mode exception, with the file
                // and object version for context.
                throw new Exception($"Error merging file {file} on object {obj.TryGetObjVerString()}.", ex);
            }
        }

        private static ObjectFile MergeOnNewFile(Vault vault, ObjectFile file, ObjVerEx objEx, MergeDocumentsSettingsConfig mergeConfig)
        {
            // The new file's content is downloaded into a temporary directory that is deleted on
            // disposal, merged on disk, and then uploaded over the same file version.
            var createdFile = CreateObjectFile(vault, objEx, file, mergeConfig.GetMergedFilename(objEx, file.Title), mergeConfig.MergeMode);

            using (var tmp = new UniqueTmpFileDownloadLocation() { CleanDirectoryOnDisposal = true })
            {
                var path = new FileInfo(Path.Combine(tmp.Directory.FullName, createdFile.GetNameForFileSystem()));
                var downloadedFile = createdFile.Download(vault, path).TargetFile;

                Merge(downloadedFile.FullName, file, objEx, mergeConfig);

                using (var mergedFileStream = File.OpenRead(downloadedFile.FullName))
                {
                    // The upload commits when this using block ends, after CopyTo has finished
                    // while the read stream is still open.
                    using (var uploadStream = new FileUploadStream(createdFile.FileVer, objEx.ObjID, vault, true) { AutomaticallyCommitOnDisposal = true })
                    {
                        mergedFileStream.CopyTo(uploadStream);
                    }
                }
            }

            return createdFile;
        }


        private static void Merge(string filePath, ObjectFile originalFile, ObjVerEx objEx, MergeDocumentsSettingsConfig mergeConfig)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new Exception("File not set.");
            }

            if (mergeConfig is null)
            {
                return;
            }

            // Merge sources are read from the latest version of the object, not from the version
            // passed in.
            var committedObj = new ObjVerEx(objEx.Vault, objEx.Vault.ObjectOperations?.GetLatestObjVerEx(objEx.ObjID, false, false, false));

            var mergeConfigs = mergeConfig.Merge?.ToList();

            // After-page insertion runs first so its page numbers refer to the unmodified file
            // rather than one with start documents already prepended.
            var docWithAfterPagesInsert = InsertAfterPage(new Document(new FileInfo(filePath).FullName), mergeConfigs, committedObj, originalFile);

            var docWithOnStart = InsertOnStart(docWithAfterPagesInsert, mergeConfigs, committedObj, originalFile);

            var docWithOnEnd = InsertOnEnd(docWithOnStart, mergeConfigs, committedObj, originalFile);

            if (docWithOnEnd is null)
            {
                return;
            }

            docWithOnEnd.Save(filePath);
        }

        private static Document InsertAfterPage(Document sourceDoc, IEnumerable<MergeConfig> configurations, ObjVerEx obj, ObjectFile originalFile)
        {
            // Entries are grouped by target page, and entries sharing a page concatenate in
            // configuration order. For example, entries A on page 2, B on page 5 and C on page 2
            // give {2: [A, C], 5: [B]}.
            var insertAfterPageList = configurations?.Where(m => m?.InsertLocation == DocumentInsertLocation.AfterPage)?.ToList();
            if (insertAfterPageList == null || !insertAfterPageList.Any())
            {
                return sourceDoc;
            }

            var dic = new Dictionary<int, IEnumerable<Document>>();

            foreach (var m in insertAfterPageList)
            {
                if (m is null)
                {
                    continue;
                }

                var l = dic.ContainsKey(m.InsertAfterPage) ? dic[m.InsertAfterPage]?.ToList()
                    ?? new List<Document>() : new List<Document>();
                l.AddRange(GetFiles(obj, m, originalFile) ?? new List<Document>());

                // Re-assigning the key replaces the earlier list with the extended copy built
                // above.
                dic[m.InsertAfterPage] = l;
            }

            return InsertAfterPage(sourceDoc, dic);
        }

        private static Document InsertAfterPage(Document source, Dictionary<int, IEnumerable<Document>> newDocParts)
        {
            if (source is null)
            {
                throw new ArgumentNullException("source", "Source document is null or empty.");
            }

            if (newDocParts is null || !newDocParts.Any())
            {
                return source;
            }

            // The source is cut into pieces at the requested page numbers; the first piece becomes
            // the base document.
            IEnumerable<Document> docSplittedByPage = new DocumentPageSplitter(source).Split(newDocParts.Keys);

            Document[] docSplittedByPageArr = docSplittedByPage?.ToArray() ?? new Document[] { };
            if (docSplittedByPageArr.Length == 0)
            {
                return source;
            }

            // Cloning keeps the caller's document unchanged; if the first piece is null, the whole
            // source is used as the base.
            var firstDoc = docSplittedByPageArr[0]?.Clone() ?? source.Clone();
            int inclusiveIterator = 1;

            var builder = new DocumentBuilder(firstDoc);

            builder.MoveToDocumentEnd();

            // Keys run in ascending page order. With keys 2 and 5 and pieces P0, P1, P2, the
            // result is P0, the page-2 documents, P1, the page-5 documents, P2.
            foreach (var i in newDocParts.Keys.OrderBy(i => i).ToList())
            {
                if (!newDocParts.ContainsKey(i))
                {
                    continue;
                }

                var docs = newDocParts[i] ?? new List<Document>();
                foreach (var doc in docs)
                {
                    builder.InsertBreak(BreakType.PageBreak);
                    // Inserted documents keep their own styles where they differ, while source
                    // pieces below keep their source formatting.
                    builder.InsertDocument(doc, ImportFormatMode.KeepDifferentStyles);
                }

                // Each key appends at most the next source piece, consuming the pieces in order.
                if (docSplittedByPageArr.Length > inclusiveIterator)
                {
                    builder.InsertBreak(BreakType.PageBreak);
                    builder.InsertDocument(docSplittedByPageArr[inclusiveIterator],
                        ImportFormatMode.KeepSourceFormatting);
                    inclusiveIterator++;
                }
            }

            return firstDoc;
        }

        private static Document InsertOnStart(Document sourceDoc, IEnumerable<MergeConfig> configurations, ObjVerEx obj, ObjectFile originalFile)
        {
            var insertStartList = configurations?.Where(m => m?.InsertLocation == DocumentInsertLocation.Start)?.ToList();
            if (insertStartList == null || !insertStartList.Any())
            {
                return sourceDoc;
            }

            var l = new List<Document>();
            foreach (var m in insertStartList)
            {
                l.AddRange(GetFiles(obj, m, originalFile) ?? new List<Document>());
            }

            return InsertOnStart(sourceDoc, l);
        }
        /// <summary>
        /// Builds on a clone, so the input document is left unmodified.
        /// </summary>
        private static Document InsertOnStart(Document sourceDoc, IEnumerable<Document> newDocParts)
        {
            if (sourceDoc is null)
            {
                throw new ArgumentNullException("sourceDoc", "Source document is null or empty.");
            }

            var doc = sourceDoc.Clone();
            var builder = new DocumentBuilder(doc);

            builder.MoveToDocumentStart();

            newDocParts = newDocParts ?? new Document[] { };
            foreach (var docPart in newDocParts)
            {
                // Each inserted part is followed by a page break, separating it from whatever
                // follows.
                builder.InsertDocument(docPart, ImportFormatMode.KeepSourceFormatting);
                builder.InsertBreak(BreakType.PageBreak);
            }

            return doc;
        }

        private static Document InsertOnEnd(Document sourceDoc, IEnumerable<Document> newDocParts)
        {
            if (sourceDoc is null)
            {
                throw new ArgumentNullException("sourceDoc", "Source document is null or empty.");
            }

            var doc = sourceDoc.Clone();
            var builder = new DocumentBuilder(doc);

            builder.MoveToDocumentEnd();

            newDocParts = newDocParts ?? new Document[] { };
            foreach (var docPart in newDocParts)
            {
                // Here the page break comes before each part, separating it from the preceding
                // content.
                builder.InsertBreak(BreakType.PageBreak);
                builder.InsertDocument(docPart, ImportFormatMode.KeepSourceFormatting);
            }

            return doc;
        }

        private static Document InsertOnEnd(Document sourceDoc, IEnumerable<MergeConfig> configurations, ObjVerEx obj, ObjectFile originalFile)
        {
            var insertEndList = configurations?.Where(m => m?.InsertLocation == DocumentInsertLocation.End)?.ToList();
            if (insertEndList == null || !insertEndList.Any())
            {
                return sourceDoc;
            }

            var l = new List<Document>();
            foreach (var m in insertEndList)
            {
                l.AddRange(GetFiles(obj, m, originalFile) ?? new List<Document>());
            }

            return InsertOnEnd(sourceDoc, l);
        }

        private static IEnumerable<Document> GetFiles(ObjVerEx committedObj, MergeConfig mergeConfig, ObjectFile originalFile)
        {
            // The entry's file selector picks files across the objects it resolves from the
            // committed object version.
            var l = mergeConfig?.File?.GetSelectedFilesFromMultipleObjects(committedObj)?.ToList() ?? new List<ObjectFile>();

            // Drops the file being processed so a document is never merged into itself.
            l = l.Where(f => f.FileGUID != originalFile.FileGUID).ToList();
            // Calls the base overload with the filtered list, which yields each file's content as
            // a byte array.
            var bytes = GetFiles(committedObj, l, null);

            if (bytes is null)
            {
                return null;
            }

            // Null contents are skipped. The sequence is lazy, so every enumeration builds new
            // Document objects; callers materialise it once with AddRange.
            return bytes.Where(f => f != null).Select(f => new Document(new MemoryStream(f)));
        }
    }
}
