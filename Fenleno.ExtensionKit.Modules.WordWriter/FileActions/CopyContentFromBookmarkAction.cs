/*
 * Copies bookmark content from template documents into a vault file's Word stream. For each
 * configured entry it finds the template file through TemplateSearch, relative to the source
 * object. GetBookmarksForCopy turns the entry's bookmark settings into writer configs, and
 * CopyBookmarks2WordWriter produces a new stream from them. That stream feeds the next entry. The
 * stream left after the last entry decides whether the run is logged as a success or the traced
 * operation is marked failed.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.CopyContentFromBookmarks;
using Fenleno.ExtensionKit.Modules.WordWriter.Helpers;
using Fenleno.VAF.Logging;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    public class CopyContentFromBookmarkAction : FileAction
    {
        private IEnumerable<CopyContentFromBookmarkActionConfig> CopyBookmarksContentConfigs { get; }
        public CopyContentFromBookmarkAction(IEnumerable<CopyContentFromBookmarkActionConfig> copyContentFromBookmarksActionConfig, IEnumerable<string> sourceFilenameWildcards, Config.Configuration config) : base(sourceFilenameWildcards, config)
        {
            CopyBookmarksContentConfigs = copyContentFromBookmarksActionConfig;
        }

        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            var objEx = new ObjVerEx(vault, sourceObj);
            // A null list of entries is treated as empty; the loop is then skipped and the input
            // stream is returned unchanged.
            var copyBookmarksContentConfigs = CopyBookmarksContentConfigs?.ToList() ?? new List<CopyContentFromBookmarkActionConfig>();

            if (objFile == null || objFileStream == null)
                return null;
            // Scopes the work in a logged, traced operation; ctx.Fail below marks it failed before
            // the using block disposes it.
            using (var ctx = new Operation(Log, $"Executing CopyContentFromBookmarkAction for file {objFile.GetNameForFileSystem()}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                foreach (var copyContentFromBookmark in copyBookmarksContentConfigs)
                {
                    var templateFile = TemplateSearch.GetTemplateFile(objEx, copyContentFromBookmark.Template);
                    var bookmarksForCopy = GetBookmarksForCopy(copyContentFromBookmark.CopyContentFromBookmarkConfig);
                    CopyBookmarksContentConfig copyBookmarksContentConfig = new CopyBookmarksContentConfig(templateFile, objFileStream, bookmarksForCopy, errorHandlingBehaviour);
                    var bookmark2WordWriter = new CopyBookmarks2WordWriter();
                    // The writer's first output replaces objFileStream, so two entries that copy
                    // into the same file apply one after the other; an empty result gives null.
                    objFileStream = bookmark2WordWriter.WriteData(copyBookmarksContentConfig).FirstOrDefault();
                }

                if (objFileStream != null)
                {
                    Log.Info("Rule action successfully copied bookmark content in the Word file {FileName}.", objFile.GetNameForFileSystem());
                    return objFileStream;
                }
                else
                {
                    Log.Warn("Rule action failed to copy bookmark content in Word file {FileName}.", objFile.GetNameForFileSystem());
                    ctx.Fail();
                }

                return null;
            }
        }

        /// <summary>
        /// Maps each bookmark setting to a CopyBookmarkContentConfig holding the source bookmark,
        /// where the content goes and the target bookmark, keeping the input order; the list itself
        /// must not be null, because foreach over null throws.
        /// </summary>
        private List<CopyBookmarkContentConfig> GetBookmarksForCopy(List<CopyContentFromBookmarkConfig> bookmarks)
        {
            var bookmarksForCopy = new List<CopyBookmarkContentConfig>();

            foreach (var bookmark in bookmarks)
            {
                var bookmarkForCopy = new CopyBookmarkContentConfig(bookmark.WordBookmark, bookmark.BookmarkContentDestination, bookmark.TargetWordBookmark);
                bookmarksForCopy.Add(bookmarkForCopy);
            }

            return bookmarksForCopy;
        }
    }
}
