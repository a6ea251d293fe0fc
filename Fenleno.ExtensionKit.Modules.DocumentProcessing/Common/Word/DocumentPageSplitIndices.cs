/*
 * Word counterpart of the PDF page grouping. It reads the Aspose.Words page count and delegates to
 * BuildPageGroups by split mode, returning 1-based page lists, one per output document.
 */
using Aspose.Words.Saving;
using MFiles.VAF.Common;
using NLog;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ModuleSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Operations;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Word
{
    /// <summary>
    /// Contains methods used to get the page groups in a Word document
    /// </summary>
    public static class DocumentPageSplitIndices
    {
        /// <summary> The logger </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public static List<List<int>> GetPageGroups(Aspose.Words.Document doc, ObjVerEx src, SplitOptionsConfig cfg)
        {
            // A null document, a null config and a document with no pages all return an empty
            // list, so callers get nothing to split instead of an exception.
            if (doc == null || cfg == null || doc.PageCount == 0)
            {
                return new List<List<int>>();
            }

            Log.Debug($"Preparing to split Word document with {doc.PageCount} pages using mode: {cfg.SplitMode}");
            if (cfg.SplitMode == SplitMode.Interval)
            {
                return BuildPageGroups.BuildIntervalGroups(doc.PageCount, src, cfg);
            }

            if (cfg.SplitMode == SplitMode.FixedPoints)
            {
                return BuildPageGroups.BuildFixedPointGroups(doc.PageCount, src, cfg);
            }

            // Split modes other than Interval and FixedPoints produce no groups.
            return new List<List<int>>();
        }
    }
}
