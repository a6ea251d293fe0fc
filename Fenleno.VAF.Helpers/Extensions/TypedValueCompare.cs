/*
 * Comparers that order two M-Files TypedValues as strings, booleans, integers, two-decimal
 * numbers, timestamps, dates or times of day. Each one reads both sides through the matching
 * ConvertToNetType reader and then uses the .NET CompareTo of the result. A side that can't be
 * read counts as smaller than any value, and two such sides are equal. The result follows
 * CompareTo: negative, zero or positive.
 */
using System;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class TypedValueCompare
    {
        public static int CompareAsStrings(this TypedValue tv1, TypedValue tv2)
        {
            // A null or unreadable value counts as an empty string, so it compares equal to empty
            // text. string.CompareTo compares with the current culture.
            var stringValueOrDefault1 = ConvertToNetType.ToText(tv1) ?? string.Empty;
            var stringValueOrDefault2 = ConvertToNetType.ToText(tv2) ?? string.Empty;

            return stringValueOrDefault1.CompareTo(stringValueOrDefault2);
        }

        public static int CompareAsBooleans(this TypedValue tv1, TypedValue tv2)
        {
            var nbv1 = ConvertToNetType.ToBool(tv1);
            var nbv2 = ConvertToNetType.ToBool(tv2);

            if (IsAnyNull(nbv1, nbv2))
            {
                // This branch sorts nulls first: null against true gives -1.
                return CompareNullable(nbv1, nbv2);
            }

            return nbv1.Value.CompareTo(nbv2.Value);
        }

        public static int CompareAsIntegers(this TypedValue tv1, TypedValue tv2)
        {
            // ToInt rounds before the comparison, so 2.4 and 2 compare equal.
            var niv1 = ConvertToNetType.ToInt(tv1);
            var niv2 = ConvertToNetType.ToInt(tv2);

            if (IsAnyNull(niv1, niv2))
            {
                return CompareNullable(niv1, niv2);
            }

            return niv1.Value.CompareTo(niv2.Value);
        }

        public static int CompareAsDecimals(this TypedValue tv1, TypedValue tv2)
        {
            // Compared as double, rounded to two decimals: 1.001 and 1.004 are equal.
            var nfv1 = ConvertToNetType.ToDouble(tv1);
            var nfv2 = ConvertToNetType.ToDouble(tv2);

            if (IsAnyNull(nfv1, nfv2))
            {
                return CompareNullable(nfv1, nfv2);
            }

            return Math.Round(nfv1.Value, 2).CompareTo(Math.Round(nfv2.Value, 2));
        }

        public static int CompareAsTimestamps(this TypedValue tv1, TypedValue tv2)
        {
            var ndtv1 = ConvertToNetType.ToDateTime(tv1);
            var ndtv2 = ConvertToNetType.ToDateTime(tv2);

            if (IsAnyNull(ndtv1, ndtv2))
            {
                return CompareNullable(ndtv1, ndtv2);
            }

            return ndtv1.Value.CompareTo(ndtv2.Value);
        }

        public static int CompareAsDates(this TypedValue tv1, TypedValue tv2)
        {
            var ndtv1 = ConvertToNetType.ToDateTime(tv1);
            var ndtv2 = ConvertToNetType.ToDateTime(tv2);

            if (IsAnyNull(ndtv1, ndtv2))
            {
                return CompareNullable(ndtv1, ndtv2);
            }

            // Only the calendar day is compared; two values on the same day at different hours
            // give 0.
            return ndtv1.Value.Date.CompareTo(ndtv2.Value.Date);
        }

        public static int CompareAsTimes(this TypedValue tv1, TypedValue tv2)
        {
            var ndtv1 = ConvertToNetType.ToDateTime(tv1);
            var ndtv2 = ConvertToNetType.ToDateTime(tv2);

            if (IsAnyNull(ndtv1, ndtv2))
            {
                return CompareNullable(ndtv1, ndtv2);
            }

            // Only the time of day is compared, so 09:00 on any day is before 10:00 on any other
            // day.
            return ndtv1.Value.TimeOfDay.CompareTo(ndtv2.Value.TimeOfDay);
        }

        private static bool IsAnyNull<T>(T? arg1, T? arg2) where T : struct
        {
            // The callers first check IsAnyNull, so CompareNullable only ever receives at least
            // one null.
            return arg1 == null || arg2 == null;
        }

        private static int CompareNullable<T>(T? arg1, T? arg2) where T : struct
        {
            if (arg1 == null && arg2 == null) { return 0; }
            if (arg1 == null) { return -1; }
            if (arg2 == null) { return 1; }
            // Reached only when both sides have a value, which the callers never let happen; both
            // sides are then treated as equal.
            return 0;
        }
    }
}
