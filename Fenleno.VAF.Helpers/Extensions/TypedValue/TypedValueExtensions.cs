/*
 * Edits M-Files typed values in place and returns the same instance, so callers can chain the
 * calls. Text values can have trailing whitespace trimmed, non-breaking spaces replaced, or be cut
 * to 100 characters with a warning logged. Append merges a second value into the first. Text is
 * concatenated, and lookups are added to a multi-select lookup without repeating items. Any type
 * it cannot combine raises an exception.
 */
using MFilesAPI;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    public static class TypedValueExtensions
    {
        static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Applies only to single- and multi-line text. Values that are empty or only whitespace
        /// are left untouched, not even trimmed.
        /// </summary>
        public static void NormalizeWhitespacesInTextValue(this MFilesAPI.TypedValue newVal)
        {
            if (newVal == null || (newVal.DataType != MFDataType.MFDatatypeMultiLineText && newVal.DataType != MFDataType.MFDatatypeText))
                return;

            // TrimEnd also removes trailing non-breaking spaces, because .NET treats U+00A0 as
            // whitespace.
            var valueString = (newVal.GetValueAsUnlocalizedText() ?? string.Empty).TrimEnd();
            if (string.IsNullOrWhiteSpace(valueString))
                return;

            newVal.SetValue(newVal.DataType, valueString.Replace('\u00A0', ' '));
        }

        /// <summary>
        /// Returns true only when the value was cut. A value of 100 characters or fewer is not
        /// rewritten, even if it had trailing whitespace.
        /// </summary>
        public static bool TrimTextValue(this MFilesAPI.TypedValue newVal)
        {
            if (newVal == null || newVal.DataType != MFDataType.MFDatatypeText)
                return false;

            var valueString = (newVal.GetValueAsUnlocalizedText() ?? string.Empty).TrimEnd();
            // For example, a 105-character value keeps its first 100 characters, and whitespace
            // left at the new end is trimmed again, so the result can be shorter than 100.
            if (valueString.Length > 100)
            {
                newVal.SetValue(MFDataType.MFDatatypeText, valueString.Substring(0, 100).TrimEnd());
                Logger.Warn("Text value is more than 100 characters long and will be trimmed.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends second value to first value and returns first value with combined content.
        /// </summary>
        /// <param name="first">Target value.</param>
        /// <param name="second">Source value.</param>
        /// <returns>Combined value.</returns>
        public static MFilesAPI.TypedValue Append(this MFilesAPI.TypedValue first, MFilesAPI.TypedValue second)
        {
            // If either side is null, first is returned unchanged rather than raising an
            // exception.
            if (first == null || second == null)
            {
                return first;
            }

            // A multi-select lookup target accepts only lookup-based sources; any other source
            // type raises an exception.
            if (first.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                if (!second.DataType.IsLookupBased())
                    throw new Exception($"Cannot append value of type {second.DataType} to multi select lookup value.");

                return AppendLookups(first, second);
            }

            // Text-based targets take the source's unlocalized text, whatever the source's data
            // type.
            if (first.DataType.IsTextBased())
            {
                return AppendText(first, second);
            }

            throw new Exception($"Cannot append to type {first.DataType}.");
        }

        /// <summary>
        /// Appends text from second value to first value and returns first value with combined content.
        /// </summary>
        /// <param name="first">Target value.</param>
        /// <param name="second">Source value.</param>
        /// <returns>Combined value.</returns>
        private static MFilesAPI.TypedValue AppendText(this MFilesAPI.TypedValue first, MFilesAPI.TypedValue second)
        {
            // The two texts are joined with no separator: "ab" and "cd" give "abcd".
            var firstString = first?.GetValueAsUnlocalizedText() ?? string.Empty;
            var secondString = second?.GetValueAsUnlocalizedText() ?? string.Empty;

            first?.SetValue(first.DataType, firstString + secondString);

            return first;
        }

        private static MFilesAPI.TypedValue AppendLookups(this MFilesAPI.TypedValue first, MFilesAPI.TypedValue second)
        {
            // The target's existing lookups are copied into a list that keeps their order, and new
            // items are added after them.
            var targetLookups = first?.GetValueAsLookups()?.Cast<Lookup>().ToList() ?? new List<Lookup>();
            // A multi-select source gives all of its lookups and a single lookup gives one. Any
            // other type gives none, so the target is only rebuilt.
            var sourceLookups = second?.DataType == MFDataType.MFDatatypeMultiSelectLookup ?
                second?.GetValueAsLookups()?.Cast<Lookup>() :
                second?.DataType == MFDataType.MFDatatypeLookup ?
                new Lookup[] { second?.GetValueAsLookup() } :
                new Lookup[0];

            foreach (var lookup in sourceLookups ?? new Lookup[0])
            {
                // Duplicates are found by Item alone. For example, target items 5 and 7 plus
                // source items 7 and 9 give 5, 7, 9.
                if ( lookup == null || targetLookups.Any(l => l?.Item == lookup.Item))
                    continue;

                targetLookups.Add(lookup);
            }

            var lookups = new LookupsClass();
            foreach (var value in targetLookups)
            {
                // Index -1 appends, so the combined order is kept.
                lookups.Add(-1,value);
            }

            first?.SetValueToMultiSelectLookup(lookups);

            return first;
        }
    }
}
