/*
 * Implements a "starts with" test for each property data type by turning both typed values into
 * text and checking whether the first begins with the second. For scalar types, a null value or a
 * failed conversion becomes an empty string, and an empty second value matches anything. Single
 * lookups compare their ids as text: two nulls count as a match and one null as a mismatch.
 * Multiselect lookups pass when the second id list is an ordered prefix of the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    public class StartWithOperator : Operator
    {
        protected override bool CompareBooleans(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToBool(tv1)?.ToString() : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToBool(tv2)?.ToString() : null) ?? string.Empty;
            // string.StartsWith(string) compares by the current culture; "True" starts with "" and
            // is true, while "True" against "False" is false.
            return value1.StartsWith(value2);
        }

        protected override bool CompareDates(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Date.ToString() is formatted by the current culture and still carries a midnight
            // time part, so the result depends on that culture's date format.
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToDateTime(tv1)?.Date.ToString() : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToDateTime(tv2)?.Date.ToString() : null) ?? string.Empty;
            return value1.StartsWith(value2);
        }

        protected override bool CompareDecimals(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToFloat(tv1)?.ToString() : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToFloat(tv2)?.ToString() : null) ?? string.Empty;
            // This is a text prefix and not a numeric test: 12.5 starts with 12, and so does 123.
            return value1.StartsWith(value2);
        }

        protected override bool CompareIntegers(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToLong(tv1)?.ToString() : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToLong(tv2)?.ToString() : null) ?? string.Empty;
            // Example: 1234 against 12 gives "1234".StartsWith("12"), which is true; -5 against 5
            // is false because "-5" begins with a minus sign.
            return value1.StartsWith(value2);
        }

        protected override bool CompareStrings(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToText(tv1) : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToText(tv2) : null) ?? string.Empty;
            return value1.StartsWith(value2);
        }

        protected override bool CompareTimes(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // A TimeSpan prints as hh:mm:ss, with fractional seconds only when they are present,
            // so this acts mostly as an equality test on the time of day.
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToDateTime(tv1)?.TimeOfDay.ToString() : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToDateTime(tv2)?.TimeOfDay.ToString() : null) ?? string.Empty;
            return value1.StartsWith(value2);
        }

        protected override bool CompareTimestamps(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // The full date and time is formatted by the current culture, so a shorter second
            // value can match a date part and ignore the time.
            string value1 = (tv1 != null ? Extensions.TypedValue.ConvertToNetType.ToDateTime(tv1)?.ToString() : null) ?? string.Empty;
            string value2 = (tv2 != null ? Extensions.TypedValue.ConvertToNetType.ToDateTime(tv2)?.ToString() : null) ?? string.Empty;
            return value1.StartsWith(value2);
        }

        protected override bool CompareLookups(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Ids are compared as text, so lookup id 123 starts with id 12 and the test returns
            // true.
            string value1 = tv1 != null ? MFilesHelpers.GetLookupId(tv1)?.ToString() : null;
            string value2 = tv2 != null ? MFilesHelpers.GetLookupId(tv2)?.ToString() : null;
            if (value1 == null && value2 == null)
                return true; //considered "Starts With"
            else if (value1 == null || value2 == null)
                return false; //considered "Not Starting With"
            return value1.StartsWith(value2);
        }

        protected override bool CompareMultiselectLookups(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // ToList keeps the lookups in their order, and the prefix check below depends on that
            // order.
            List<int> list1 = tv1 != null ? MFilesHelpers.GetLookupIds(tv1)?.ToList() : null;
            List<int> list2 = tv2 != null ? MFilesHelpers.GetLookupIds(tv2)?.ToList() : null;
            if (list1 == null && list2 == null)
                return true; //considered "Starts With"
            else if (list1 == null || list2 == null)
                return false; //considered "Not Starting With"
            else if (list1.Count < list2.Count)
                return false; //considered "Not Starting With" since list1 must be greater than list2
            // Example: [5,7,9] against [5,7] takes [5,7] and matches, so the result is true;
            // against [7,5] the result is false. An empty second list always matches.
            return list1.Take(list2.Count).SequenceEqual(list2);
        }
    }
}
