/*
 * Turns a page count and split options into groups of 1-based page numbers, where each inner list
 * holds the pages of one output document. BuildIntervalGroups cuts the pages into consecutive
 * chunks of a fixed size. BuildFixedPointGroups combines groups parsed from a property text with
 * ranges that end at configured split points. Sizes and split points are either static config
 * values or are read from the source object through PropertyHelpers.GetDynamicValue. The PDF and
 * Word DocumentPageSplitIndices classes call these methods with their own page counts.
 */
using MFiles.VAF.Common;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common
{
    /// <summary>
    /// Contains building of page groups methods
    /// </summary>
    public static class BuildPageGroups
    {
        /// <summary> The logger </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Example: pageCount 10 and step 4 give [1-4], [5-8] and [9,10]; the Min on the range
        /// length trims the last chunk to the pages that are left.
        /// </summary>
        public static List<List<int>> BuildIntervalGroups(int pageCount, ObjVerEx source, SplitOptionsConfig cfg)
        {
            var step = cfg.PagesPerSplitType == PageSplitValueType.Static ? cfg.PagesPerSplit : PropertyHelpers.GetDynamicValue(cfg.DynamicPagesPerSplit, source);
            // A zero or negative step would stop the loop from advancing, so it is raised to 1,
            // which puts every page in its own group.
            if (step <= 0)
            {
                step = 1;
            }

            Log.Debug($"Interval split: pageCount = {pageCount}, step = {step}");

            var groups = new List<List<int>>();
            for (var startPage = 1; startPage <= pageCount; startPage = startPage + step)
            {
                var group = Enumerable.Range(startPage, System.Math.Min(step, pageCount - startPage + 1)).ToList();

                groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// Static and dynamic split points mark the last page of a group: with 10 pages and points
        /// 3 and 7 the result is [1-3], [4-7], [8-10]. Groups parsed from a property come first in
        /// the result, followed by the split-point ranges.
        /// </summary>
        public static List<List<int>> BuildFixedPointGroups(int pageCount, ObjVerEx source, SplitOptionsConfig cfg)
        {
            var groupsFromParse = new List<List<int>>();
            var splitPoints = new List<int> { };
            Log.Debug($"FixedPoint split: pageCount = {pageCount}");

            foreach (var splitPoint in cfg.PageSplitPoints ?? Enumerable.Empty<PageSplitPoints>())
            {
                switch (splitPoint.SplitPointValueType)
                {
                    case PageSplitValueTypeExt.Static:
                        splitPoints.Add(splitPoint.StaticValue);
                        break;
                    case PageSplitValueTypeExt.Dynamic:
                        splitPoints.Add(PropertyHelpers.GetDynamicValue(splitPoint.DynamicValue, source));
                        break;
                    case PageSplitValueTypeExt.ParseFromProperty:
                        // A null source or null property text becomes an empty string, which the
                        // parser turns into no groups. The whole method then returns an empty list
                        // rather than any partial result.
                        var parsed = Pdf.SplitInstructionParser.ParseSplitInstruction(source?.GetPropertyText(splitPoint.ParseFromProperty) ?? string.Empty, pageCount);
                        if (parsed == null || !parsed.Any()) // abort if wrong input
                        {
                            return new List<List<int>>();
                        }
                        else
                        {
                            foreach (var grp in parsed)
                            {
                                // Page numbers outside 1..pageCount are dropped here, and a group
                                // left empty is still added.
                                groupsFromParse.Add(grp.Where(p => p > 0 && p <= pageCount).Distinct().OrderBy(p => p).ToList());
                            }
                        }

                        break;
                }
            }

            // Points at or past the last page are dropped because they would leave an empty final
            // group, and duplicates would produce an empty range.
            var sortedSplitPoints = splitPoints
                    .Where(b => b > 0 && b < pageCount)
                    .Distinct()
                    .OrderBy(b => b)
                    .ToList();

            if (sortedSplitPoints.Any())
            {
                int prev = 1;

                foreach (var split in sortedSplitPoints)
                {
                    // Each range runs from the page after the previous point through the point
                    // itself.
                    groupsFromParse.Add(Enumerable.Range(prev, split - prev + 1).ToList());
                    prev = split + 1;
                }

                if (prev <= pageCount)
                {
                    // Adds the tail, from the page after the last point through the final page.
                    groupsFromParse.Add(Enumerable.Range(prev, pageCount - prev + 1).ToList());
                }
            }
            // if no valid split points are provided, make sure that all pages are in a group
            else if (!groupsFromParse.Any()) 
            {
                groupsFromParse.Add(Enumerable.Range(1, pageCount).ToList());
            }

            return groupsFromParse;
        }
    }
}
