/*
 * Resolves a text value to a value-list item ID, or to an M-Files object ID or title, when an
 * exact match may not exist. Each path tries the cheapest match first: an exact name or property
 * search, then a match on normalized text, then fuzzy scoring. The fuzzy stage averages a
 * token-set ratio and a plain ratio and accepts the best candidate only at or above Threshold ×
 * 100. Vault searches catch their exceptions and return an empty list, so a failed search looks
 * like no hits and the caller moves on. A result of -1 or null means no match.
 */
using MFiles.VAF.Common;
using NLog;
using Raffinert.FuzzySharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFConditionType = MFilesAPI.MFConditionType;
using MFSearchFlags = MFilesAPI.MFSearchFlags;
using TypedValue = MFilesAPI.TypedValue;
using Vault = MFilesAPI.Vault;
using ValueListItem = MFilesAPI.ValueListItem;
using NameBasedLookupObjectSettings = Fenleno.ExcelIntegration.MFiles.Helpers.NameBasedLookupObjectSettings;
using PropertyBasedLookupObjectSettings = Fenleno.ExcelIntegration.MFiles.Helpers.PropertyBasedLookupObjectSettings;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
    /// <summary>
    /// One extra search condition. ApplyFilterConditions adds it to the searches that receive the
    /// settings and skips it when Value is null.
    /// </summary>
    public class SmartLookupResolvedFilterCondition
    {
        public int PropertyDefId { get; set; }

        public MFConditionType ConditionType { get; set; }

        public TypedValue Value { get; set; }
    }

    /// <summary>
    /// Runtime smart-lookup settings. Threshold is on a 0 to 1 scale, FuzzyTimeoutSeconds limits
    /// each fuzzy loop, and FilterConditions narrow the broad candidate searches.
    /// </summary>
    public class SmartLookupSettings
    {
        public bool Enabled { get; set; }

        public double Threshold { get; set; }

        public int FuzzyTimeoutSeconds { get; set; }

        public IEnumerable<SmartLookupResolvedFilterCondition> FilterConditions { get; set; }
    }

    internal static class SmartLookupHelper
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the ID of the item whose name best matches inputValue, or -1. It tries a
        /// case-insensitive exact name first, then a unique normalized match, then fuzzy scoring.
        /// allItems must not be null, and its order decides ties, because the first exact hit and
        /// the first of equally scored candidates win.
        /// </summary>
        internal static int TryFindVlItemId(
            string inputValue,
            List<ValueListItem> allItems,
            SmartLookupSettings smartLookup)
        {
            if (string.IsNullOrWhiteSpace(inputValue))
            {
                return -1;
            }

            var exactMatch = allItems.FirstOrDefault(i =>
                string.Equals(i.Name, inputValue, StringComparison.OrdinalIgnoreCase)
            );

            if (exactMatch != null)
            {
                return exactMatch.ID;
            }

            // For example, 'U.S.A.' normalizes to 'usa', so an item named 'USA' matches at this
            // stage even though the exact comparison failed.
            var normalizedInput = NormalizeForFuzzyMatch(inputValue);

            var normalizedMatches = allItems
                .Where(i => NormalizeForFuzzyMatch(i.Name) == normalizedInput)
                .ToList();

            // Several items that share the normalized text are ambiguous. They become the only
            // fuzzy candidates below instead of being resolved here.
            if (normalizedMatches.Count == 1)
            {
                Log.Debug("Smart VL lookup: normalized match '{Input}' → '{Match}'.",
                    inputValue, normalizedMatches[0].Name);
                return normalizedMatches[0].ID;
            }

            var candidates = normalizedMatches.Any() ? normalizedMatches : allItems;

            int bestId = -1;
            string bestName = null;
            double bestScore = 0;
            int evaluated = 0;
            var stopwatch = Stopwatch.StartNew();

            foreach (var candidate in candidates)
            {
                // On timeout the method returns -1, even if a candidate above the threshold was
                // already found.
                if (stopwatch.Elapsed.TotalSeconds > smartLookup.FuzzyTimeoutSeconds)
                {
                    Log.Warn("Smart VL lookup: fuzzy match timed out after {Timeout}s for '{Input}'. " +
                        "Evaluated {Evaluated}/{Total} candidates.",
                        smartLookup.FuzzyTimeoutSeconds, inputValue, evaluated, candidates.Count);
                    return -1;
                }

                var normalizedCandidate = NormalizeForFuzzyMatch(candidate.Name);
                // The two scores are averaged. For example, 100 and 70 give 85.0, which passes a
                // 0.8 threshold (80) but not a 0.9 threshold (90).
                var score = (Fuzz.TokenSetRatio(normalizedInput, normalizedCandidate) +
                             Fuzz.Ratio(normalizedInput, normalizedCandidate)) / 2.0;

                // The strict comparison keeps the earlier candidate when scores are equal. If
                // every score is 0, bestId stays -1.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestId = candidate.ID;
                    bestName = candidate.Name;
                }

                evaluated++;
            }

            if (bestScore >= smartLookup.Threshold * 100)
            {
                Log.Debug("Smart VL lookup: fuzzy match '{Input}' → '{Match}' (score {Score}).",
                    inputValue, bestName, bestScore);
                return bestId;
            }

            Log.Debug("Smart VL lookup: no match above threshold for '{Input}' (best score {Score}).",
                inputValue, bestScore);
            return -1;
        }

        /// <summary>
        /// Finds an object of the configured type and class by name and returns its ID, or -1. The
        /// exact name search comes first, and several exact hits are narrowed by fuzzy scoring.
        /// Only when the exact search finds nothing does it fall back to fuzzy matching over every
        /// object the broad search returns.
        /// </summary>
        internal static int TrySmartObjectNameMatch(
            Vault vault,
            string inputValue,
            NameBasedLookupObjectSettings settings,
            SmartLookupSettings smartLookup)
        {
            if (string.IsNullOrWhiteSpace(inputValue))
            {
                return -1;
            }

            // The exact search gets null settings, so FilterConditions apply only to the broad
            // search below.
            var exactNameResults = SearchObjectsByName(
                vault,
                settings.ResultObjectTypeID,
                settings.ResultObjClassID,
                inputValue,
                null,
                settings.SearchTimeout);

            if (exactNameResults.Count == 1)
            {
                return exactNameResults[0].ID;
            }

            // Returns directly without the broad search, even when fuzzy matching among the exact
            // hits gives -1.
            if (exactNameResults.Count > 1)
            {
                return FuzzyMatchObjects(
                    inputValue,
                    exactNameResults,
                    obj => GetObjectTitle(obj),
                    smartLookup.Threshold,
                    smartLookup.FuzzyTimeoutSeconds);
            }

            // Fetches every object of the type and class that satisfies the filter conditions,
            // which can be many. The fuzzy timeout limits the scoring that follows but not this
            // search, which is bounded by SearchTimeout.
            var broad = SearchObjectsForFuzzy(
                vault,
                settings.ResultObjectTypeID,
                settings.ResultObjClassID,
                smartLookup,
                settings.SearchTimeout);

            if (broad.Count == 0)
            {
                Log.Debug("Smart OT name lookup: no candidates found for '{Input}'.", inputValue);
                return -1;
            }

            // A lone broad candidate is still checked against the threshold.
            if (broad.Count == 1)
            {
                Log.Debug("Smart OT name lookup: single candidate for '{Input}' → '{Match}'.",
                    inputValue, GetObjectTitle(broad[0]));
                return FuzzyMatchObjects(
                    inputValue,
                    broad,
                    obj => GetObjectTitle(obj),
                    smartLookup.Threshold,
                    smartLookup.FuzzyTimeoutSeconds);
            }

            Log.Debug("Smart OT name lookup: fuzzy matching {Count} candidates for '{Input}'.",
                broad.Count, inputValue);

            return FuzzyMatchObjects(
                inputValue,
                broad,
                obj => GetObjectTitle(obj),
                smartLookup.Threshold,
                smartLookup.FuzzyTimeoutSeconds);
        }

        /// <summary>
        /// Property-based counterpart of TrySmartObjectNameMatch. exactData is searched for by
        /// equality on the configured property, and fuzzy scoring compares inputValue with that
        /// property's display value. Blank input does not stop the exact search; it only makes the
        /// fuzzy stages return -1.
        /// </summary>
        internal static int TrySmartObjectPropertyMatch(
            Vault vault,
            string inputValue,
            PropertyBasedLookupObjectSettings settings,
            TypedValue exactData,
            MFilesAPI.PropertyDef property,
            SmartLookupSettings smartLookup)
        {
            // Passing null settings leaves FilterConditions out of this exact search.
            var classResults = SearchObjectsByProperty(
                vault,
                settings,
                exactData,
                MFConditionType.MFConditionTypeEqual,
                null,
                settings.SearchTimeout);

            if (classResults.Count == 1)
            {
                return classResults[0].ID;
            }

            if (classResults.Count > 1)
            {
                return FuzzyMatchObjects(
                    inputValue,
                    classResults,
                    obj => GetObjectPropertyDisplayValue(obj, settings.ResultObjProperty.ID),
                    smartLookup.Threshold,
                    smartLookup.FuzzyTimeoutSeconds);
            }

            // The broad search takes the IDs of the type and class and skips the class when its ID
            // is 0 or less, whereas the exact search above always applies the class.
            var broad = SearchObjectsForFuzzy(
                vault,
                settings.ResultObjectType.ID,
                settings.ResultObjClass.ID,
                smartLookup,
                settings.SearchTimeout);

            if (broad.Count == 0)
            {
                Log.Debug("Smart OT property lookup: no candidates found for '{Input}'.", inputValue);
                return -1;
            }

            if (broad.Count == 1)
            {
                Log.Debug("Smart OT property lookup: single candidate for '{Input}'.", inputValue);
                return FuzzyMatchObjects(
                    inputValue,
                    broad,
                    obj => GetObjectPropertyDisplayValue(obj, settings.ResultObjProperty.ID),
                    smartLookup.Threshold,
                    smartLookup.FuzzyTimeoutSeconds);
            }

            Log.Debug("Smart OT property lookup: fuzzy matching {Count} candidates for '{Input}'.",
                broad.Count, inputValue);

            return FuzzyMatchObjects(
                inputValue,
                broad,
                obj => GetObjectPropertyDisplayValue(obj, settings.ResultObjProperty.ID),
                smartLookup.Threshold,
                smartLookup.FuzzyTimeoutSeconds);
        }

        /// <summary>
        /// Searches the latest visible versions of objects of the given type for those whose
        /// property definition 0 equals value. A classId of 0 or less means no class restriction.
        /// </summary>
        private static List<MFiles.VAF.Common.ObjVerEx> SearchObjectsByName(
            Vault vault,
            int objectTypeId,
            int classId,
            string value,
            SmartLookupSettings smartLookup,
            int timeout)
        {
            try
            {
                var sb = new MFSearchBuilder(vault);
                sb.ObjType(objectTypeId);

                if (classId > 0)
                {
                    sb.Class(classId);
                }

                var nameTv = TypedValueCreate.CreateTextTypedValue(MFilesAPI.MFDataType.MFDatatypeText, value, true);
                sb.Conditions.AddPropertyCondition(0, MFConditionType.MFConditionTypeEqual, nameTv);

                ApplyFilterConditions(sb, smartLookup);

                return sb.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, timeout);
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as an empty list, which callers treat as no
                // exact hit, so they go on to the broad search.
                Log.Warn(ex, "Smart OT name lookup: search failed for '{Value}'.", value);
                return new List<MFiles.VAF.Common.ObjVerEx>();
            }
        }

        /// <summary>
        /// Works like SearchObjectsByName, but matches data on settings.ResultObjProperty with the
        /// given condition type and always restricts the search to ResultObjClass.
        /// </summary>
        private static List<MFiles.VAF.Common.ObjVerEx> SearchObjectsByProperty(
            Vault vault,
            PropertyBasedLookupObjectSettings settings,
            TypedValue data,
            MFConditionType conditionType,
            SmartLookupSettings smartLookup,
            int timeout)
        {
            try
            {
                var sb = new MFSearchBuilder(vault);
                sb.ObjType(settings.ResultObjectType);
                sb.Class(settings.ResultObjClass);
                sb.Conditions.AddPropertyCondition(settings.ResultObjProperty.ID, conditionType, data);

                ApplyFilterConditions(sb, smartLookup);

                return sb.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, timeout);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Smart OT property lookup: search failed.");
                return new List<MFiles.VAF.Common.ObjVerEx>();
            }
        }

        /// <summary>
        /// Has no value condition, so it returns every latest visible object of the type (and of
        /// the class, when classId &gt; 0) that passes FilterConditions. On failure it returns an
        /// empty list, which ends the caller's lookup with no match.
        /// </summary>
        private static List<MFiles.VAF.Common.ObjVerEx> SearchObjectsForFuzzy(
            Vault vault,
            int objectTypeId,
            int classId,
            SmartLookupSettings smartLookup,
            int timeout)
        {
            try
            {
                var sb = new MFSearchBuilder(vault);
                sb.ObjType(objectTypeId);

                if (classId > 0)
                {
                    sb.Class(classId);
                }

                ApplyFilterConditions(sb, smartLookup);

                return sb.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, timeout);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Smart OT lookup: broad search failed for object type {ObjTypeId}.", objectTypeId);
                return new List<MFiles.VAF.Common.ObjVerEx>();
            }
        }

        /// <summary>
        /// Adds each filter condition to sb. Null settings, a null list, null entries and null
        /// values are skipped. A condition that fails to add is logged and left out, so the search
        /// runs with fewer filters instead of failing.
        /// </summary>
        private static void ApplyFilterConditions(MFSearchBuilder sb, SmartLookupSettings smartLookup)
        {
            if (smartLookup?.FilterConditions == null)
            {
                return;
            }

            foreach (var condition in smartLookup.FilterConditions)
            {
                if (condition?.Value != null)
                {
                    try
                    {
                        sb.Conditions.AddPropertyCondition(condition.PropertyDefId, condition.ConditionType, condition.Value);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Smart lookup: failed to apply filter condition for property {PropId}.",
                            condition.PropertyDefId);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same stages as TrySmartObjectNameMatch but returns the matched object's
        /// title, or null for blank input or no match.
        /// </summary>
        internal static string TrySmartObjectNameMatchDisplay(
            Vault vault,
            string inputValue,
            NameBasedLookupObjectSettings settings,
            SmartLookupSettings smartLookup)
        {
            if (string.IsNullOrWhiteSpace(inputValue))
            {
                return null;
            }

            var exactNameResults = SearchObjectsByName(
                vault,
                settings.ResultObjectTypeID,
                settings.ResultObjClassID,
                inputValue,
                null,
                settings.SearchTimeout);

            if (exactNameResults.Count == 1)
            {
                return GetObjectTitle(exactNameResults[0]);
            }

            if (exactNameResults.Count > 1)
            {
                var best = FuzzyMatchBestObject(
                    inputValue,
                    exactNameResults,
                    obj => GetObjectTitle(obj),
                    smartLookup.Threshold,
                    smartLookup.FuzzyTimeoutSeconds);

                // When FuzzyMatchBestObject finds nothing, best is null. GetObjectTitle then
                // throws inside its try block, and its catch returns null, which becomes the
                // result.
                return GetObjectTitle(best);
            }

            var broad = SearchObjectsForFuzzy(
                vault,
                settings.ResultObjectTypeID,
                settings.ResultObjClassID,
                smartLookup,
                settings.SearchTimeout);

            if (broad.Count == 0)
            {
                Log.Debug("Smart OT name lookup: no candidates found for '{Input}'.", inputValue);
                return null;
            }

            if (broad.Count == 1)
            {
                Log.Debug("Smart OT name lookup: single candidate for '{Input}' → '{Match}'.",
                    inputValue, GetObjectTitle(broad[0]));
                return GetObjectTitle(FuzzyMatchBestObject(
                    inputValue,
                    broad,
                    obj => GetObjectTitle(obj),
                    smartLookup.Threshold,
                    smartLookup.FuzzyTimeoutSeconds));
            }

            Log.Debug("Smart OT name lookup: fuzzy matching {Count} candidates for '{Input}'.",
                broad.Count, inputValue);

            var bestBroad = FuzzyMatchBestObject(
                inputValue,
                broad,
                obj => GetObjectTitle(obj),
                smartLookup.Threshold,
                smartLookup.FuzzyTimeoutSeconds);

            return GetObjectTitle(bestBroad);
        }

        /// <summary>
        /// Wraps FuzzyMatchBestObject and turns its null result into -1.
        /// </summary>
        private static int FuzzyMatchObjects(
            string inputValue,
            List<MFiles.VAF.Common.ObjVerEx> candidates,
            Func<MFiles.VAF.Common.ObjVerEx, string> getDisplayValue,
            double threshold,
            int fuzzyTimeoutSeconds)
        {
            var best = FuzzyMatchBestObject(inputValue, candidates, getDisplayValue, threshold, fuzzyTimeoutSeconds);
            return best?.ID ?? -1;
        }

        /// <summary>
        /// Returns the candidate whose display value best matches inputValue, or null; input that
        /// normalizes to blank gives null. A single candidate whose normalized value equals the
        /// input wins at once, several such ties become the only candidates for scoring, and
        /// otherwise every candidate is scored. Candidates with no display value are counted but
        /// not scored.
        /// </summary>
        private static MFiles.VAF.Common.ObjVerEx FuzzyMatchBestObject(
            string inputValue,
            List<MFiles.VAF.Common.ObjVerEx> candidates,
            Func<MFiles.VAF.Common.ObjVerEx, string> getDisplayValue,
            double threshold,
            int fuzzyTimeoutSeconds)
        {
            var normalizedInput = NormalizeForFuzzyMatch(inputValue);
            if (string.IsNullOrWhiteSpace(normalizedInput))
            {
                return null;
            }

            var normalizedMatches = candidates.Where(o =>
            {
                var display = getDisplayValue(o);
                return display != null && NormalizeForFuzzyMatch(display) == normalizedInput;
            }).ToList();

            if (normalizedMatches.Count == 1)
            {
                Log.Debug("Smart OT lookup: normalized match '{Input}' → '{Match}'.",
                    inputValue, getDisplayValue(normalizedMatches[0]));
                return normalizedMatches[0];
            }

            var evaluate = normalizedMatches.Any() ? normalizedMatches : candidates;

            MFiles.VAF.Common.ObjVerEx bestObj = null;
            string bestName = null;
            double bestScore = 0;
            int evaluated = 0;
            var stopwatch = Stopwatch.StartNew();

            foreach (var candidate in evaluate)
            {
                // A timeout returns null and discards any good match found so far. Display values
                // are read inside the loop, so property reads count toward the limit, but the
                // normalized pre-pass above is not timed.
                if (stopwatch.Elapsed.TotalSeconds > fuzzyTimeoutSeconds)
                {
                    Log.Warn("Smart OT lookup: fuzzy match timed out after {Timeout}s for '{Input}'. " +
                        "Evaluated {Evaluated}/{Total} candidates.",
                        fuzzyTimeoutSeconds, inputValue, evaluated, evaluate.Count);
                    return null;
                }

                var candidateValue = getDisplayValue(candidate);
                if (string.IsNullOrWhiteSpace(candidateValue))
                {
                    evaluated++;
                    continue;
                }

                var normalizedCandidate = NormalizeForFuzzyMatch(candidateValue);
                var score = (Fuzz.TokenSetRatio(normalizedInput, normalizedCandidate) +
                             Fuzz.Ratio(normalizedInput, normalizedCandidate)) / 2.0;

                if (score > bestScore)
                {
                    bestScore = score;
                    bestObj = candidate;
                    bestName = candidateValue;
                }

                evaluated++;
            }

            // Threshold is on a 0 to 1 scale and scores on 0 to 100, hence the factor of 100. A
            // threshold of 0 still returns null when no candidate scored above 0, because bestObj
            // stays null.
            if (bestScore >= threshold * 100)
            {
                Log.Debug("Smart OT lookup: fuzzy match '{Input}' → '{Match}' (score {Score}).",
                    inputValue, bestName, bestScore);
                return bestObj;
            }

            Log.Debug("Smart OT lookup: no match above threshold for '{Input}' (best score {Score}).",
                inputValue, bestScore);
            return null;
        }

        /// <summary>
        /// Produces the comparison form that every matching stage uses. The value is lower-cased
        /// and trimmed, dots are removed from single-letter initialisms and from a short trailing
        /// abbreviation, and runs of spaces, commas, parentheses and hyphens collapse to one space.
        /// Null or empty input gives an empty string.
        /// </summary>
        internal static string NormalizeForFuzzyMatch(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var n = value.ToLowerInvariant().Trim();
            // Removes a dot that follows a lone letter when another letter and dot come after it,
            // so 'u.s.a.' becomes 'usa.'; the final dot is left for the next step.
            n = Regex.Replace(n, @"(?<=\b\w)\.(?=\w\.)", "");
            // Drops a final dot after a word of one to three characters, so 'usa.' and 'co.' lose
            // it but 'corp.' keeps it.
            n = Regex.Replace(n, @"(?<=\b\w{1,3})\.$", "");
            // For example, 'acme, inc. (north)' becomes 'acme inc. north ', and the trim below
            // removes the trailing space.
            n = Regex.Replace(n, @"[\s,()\-]+", " ");
            return n.Trim();
        }

        /// <summary>
        /// Reads the display value of the name-or-title property. Any exception, including one from
        /// a null obj, yields null.
        /// </summary>
        private static string GetObjectTitle(MFiles.VAF.Common.ObjVerEx obj)
        {
            try
            {
                return obj.GetProperty((int)MFilesAPI.MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle)?.TypedValue?.DisplayValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the display value of any property definition in the same way, returning null when
        /// the read gives no value or throws.
        /// </summary>
        private static string GetObjectPropertyDisplayValue(MFiles.VAF.Common.ObjVerEx obj, int propertyDefId)
        {
            try
            {
                return obj.GetProperty(propertyDefId)?.TypedValue?.DisplayValue;
            }
            catch
            {
                return null;
            }
        }
    }
}
