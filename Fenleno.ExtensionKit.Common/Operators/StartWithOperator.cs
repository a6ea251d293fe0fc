using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    /// <summary>
    /// Provides "starts with" operator used when filtering values.
    /// </summary>
    public class StartWithOperator : Operator
    {
        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering boolean values.
        /// </summary>
        /// <param name="tv1">Typed value containing boolean - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing boolean - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Both sides become "True" or "False" text. A null value becomes an empty string, and
            // every string starts with an empty string, so an empty second value always matches.
            string left = tv1?.ToBool()?.ToString() ?? string.Empty;
            string right = tv2?.ToBool()?.ToString() ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering date values.
        /// </summary>
        /// <param name="tv1">Typed value containing date - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing date - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Only the date part is kept, but DateTime.ToString() still prints a midnight time in
            // the current culture's format. The prefix match therefore runs on culture-dependent
            // text.
            string left = tv1?.ToDateTime()?.Date.ToString() ?? string.Empty;
            string right = tv2?.ToDateTime()?.Date.ToString() ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering decimal values.
        /// </summary>
        /// <param name="tv1">Typed value containing decimal - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing decimal - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // The number is formatted with the current culture, so this is a text prefix, not a
            // numeric one. For example, 12.5 matches 12, and 125 also matches 12.
            string left = tv1?.ToFloat()?.ToString() ?? string.Empty;
            string right = tv2?.ToFloat()?.ToString() ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering integer values.
        /// </summary>
        /// <param name="tv1">Typed value containing integer - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing integer - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // The match is on decimal text. For example, 1234 matches 12, but -12 does not match
            // 12 because of the leading sign.
            string left = tv1?.ToLong()?.ToString() ?? string.Empty;
            string right = tv2?.ToLong()?.ToString() ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering string values.
        /// </summary>
        /// <param name="tv1">Typed value containing string - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing string - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            // StartsWith(string) without a StringComparison is case-sensitive and uses the current
            // culture's rules.
            string left = (tv1 != null ? tv1.ToText() : null) ?? string.Empty;
            string right = (tv2 != null ? tv2.ToText() : null) ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering time values.
        /// </summary>
        /// <param name="tv1">Typed value containing time - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing time - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            // TimeSpan.ToString() gives "hh:mm:ss" regardless of culture. For example, "14:30:00"
            // matches "14:3".
            string left = tv1?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty;
            string right = tv2?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies op to tv1 and tv2 arguments when filtering timestamp values.
        /// </summary>
        /// <param name="tv1">Typed value containing timestamp - first value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <param name="tv2">Typed value containing timestamp - second value in the operation (f.x. with op equals). Form of this argument does not have any restrictions (Nullable, pure value etc.).</param>
        /// <returns>Whether the first value starts with the second one.</returns>
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            // The full date and time are printed in the current culture's format, so the prefixes
            // that match depend on the server's culture.
            string left = tv1?.ToDateTime()?.ToString() ?? string.Empty;
            string right = tv2?.ToDateTime()?.ToString() ?? string.Empty;
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies operator to the lookup property.
        /// </summary>
        /// <param name="tv1">Typed value containing lookup - first value.</param>
        /// <param name="tv2">Typed value containing lookup - second value.</param>
        /// <returns></returns>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // Unlike the other comparisons, null is kept apart from empty here. Otherwise a
            // missing second lookup would match every value.
            string left = tv1 != null ? tv1.GetLookupId()?.ToString() : null;
            string right = tv2 != null ? tv2.GetLookupId()?.ToString() : null;
            // Two missing lookups count as a match.
            if (left == null && right == null)
            {
                return true;
            }
            // If only one side is missing, it never matches.
            if (left == null || right == null)
            {
                return false;
            }
            // Lookup IDs are compared as decimal text. For example, ID 123 matches 12, and ID 12
            // matches 1.
            return left.StartsWith(right);
        }

        /// <summary>
        /// Applies operator to the multi-select lookup property.
        /// </summary>
        /// <param name="tv1">Typed value containing multi-select lookup - first value.</param>
        /// <param name="tv2">Typed value containing multi-select lookup - second value.</param>
        /// <returns></returns>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // A match means the second ID list is an ordered prefix of the first one. Order comes
            // from GetLookupIds.
            List<int> left = tv1 != null ? tv1.GetLookupIds()?.ToList() : null;
            List<int> right = tv2 != null ? tv2.GetLookupIds()?.ToList() : null;
            if (left == null && right == null)
            {
                return true;
            }
            if (left == null || right == null)
            {
                return false;
            }
            // A longer second list can never be a prefix, so this returns early.
            if(left.Count < right.Count)
            {
                return false;
            }
            // For example, [5,7,9] with [5,7] gives true, but with [7,5] gives false. An empty
            // second list matches any non-null first list.
            return left.Take(right.Count).SequenceEqual(right);
        }
    }
}
