/*
 * Chooses page groups for an Aspose.Pdf document. It reads the document's page count and passes
 * it, with the source object and split config, to BuildPageGroups according to the split mode. The
 * result is a list of 1-based page lists, one per output document.
 */
using Aspose.Pdf;
using MFiles.VAF.Common;
using NLog;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ModuleSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Operations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf
{
    /// <summary>
    /// Contains methods used to get the page range in a PDF document
    /// </summary>
    public static class DocumentPageSplitIndices
    {
        /// <summary> The logger </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public static List<List<int>> GetPageSplitGroups(Document document, ObjVerEx source, SplitOptionsConfig splitConfig)
        {
            // A null document counts as zero pages, so it gets the same empty result as a missing
            // config.
            int pageCount = document?.Pages.Count ?? 0;
            if (pageCount == 0 || splitConfig == null)
            {
                return new List<List<int>>();
            }

            Log.Debug($"Preparing to split PDF document with {pageCount} pages using mode: {splitConfig.SplitMode}");
            if (splitConfig.SplitMode == SplitMode.Interval)
            {
                return BuildPageGroups.BuildIntervalGroups(pageCount, source, splitConfig);
            }

            if (splitConfig.SplitMode == SplitMode.FixedPoints)
            {
                return BuildPageGroups.BuildFixedPointGroups(pageCount, source, splitConfig);
            }

            // Any split mode other than Interval and FixedPoints yields no groups.
            return new List<List<int>>();
        }
    }
}
