/*
 * Defines the base for two-value comparisons. Compare handles null inputs itself, reduces the two
 * data types to one common type, and calls the matching abstract per-type method that a subclass
 * implements. Subclasses therefore supply only the per-type rule and receive two non-null values
 * when called through Compare. Pairs whose types can't be reconciled, and types outside the
 * switch, return false without reaching any subclass.
 */
using MFilesAPI;
using System;
using System.Linq;
using MFilesAPI.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    /// <summary>
    /// Base class for binary operations comparing typed values.
    /// </summary>
    public abstract class Operator
    {

        protected abstract bool CompareLookups(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareStrings(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareBooleans(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareIntegers(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareDecimals(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareDates(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareTimestamps(TypedValue tv1, TypedValue tv2);
        protected abstract bool CompareTimes(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// Compares two typed values based on their data types.
        /// </summary>
        public bool Compare(TypedValue tv1, TypedValue tv2)
        {
            // Two nulls count as a match and a single null as a mismatch for every operator,
            // including the negating ones.
            if (tv1 == null && tv2 == null)
                return true;

            if (tv1 == null || tv2 == null)
                return false;

            var dt = GetCommonDataType(tv1, tv2);

            switch (dt)
            {
                // Single-line and multi-line text share one string rule, so a mixed pair lands
                // here too.
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    return CompareStrings(tv1, tv2);
                case MFDataType.MFDatatypeLookup:
                    return CompareLookups(tv1, tv2);
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return CompareMultiselectLookups(tv1, tv2);
                // Both integer widths use one rule, but only when both values have the same width.
                // Integer against Integer64 yields no common type and falls through to default.
                case MFDataType.MFDatatypeInteger64:
                case MFDataType.MFDatatypeInteger:
                    return CompareIntegers(tv1, tv2);
                case MFDataType.MFDatatypeFloating:
                    return CompareDecimals(tv1, tv2);
                case MFDataType.MFDatatypeDate:
                    return CompareDates(tv1, tv2);
                case MFDataType.MFDatatypeTime:
                    return CompareTimes(tv1, tv2);
                case MFDataType.MFDatatypeTimestamp:
                    return CompareTimestamps(tv1, tv2);
                case MFDataType.MFDatatypeBoolean:
                    return CompareBooleans(tv1, tv2);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the shared type when both types match. A Text and MultiLineText pair becomes
        /// MultiLineText, and a Lookup and MultiSelectLookup pair becomes MultiSelectLookup. Any
        /// other pair gets MFDatatypeUninitialized, which Compare treats as false. For example, a
        /// Lookup compared against a MultiSelectLookup is handed to CompareMultiselectLookups.
        /// </summary>
        private static MFDataType GetCommonDataType(TypedValue tv1, TypedValue tv2)
        {
            var dataType1 = tv1.DataType;
            var dataType2 = tv2.DataType;

            if (dataType1 == dataType2)
                return tv1.DataType;

            var dataTypes = new[] { tv1.DataType, tv2.DataType };

            if (dataTypes.Contains(MFDataType.MFDatatypeText) && dataTypes.Contains(MFDataType.MFDatatypeMultiLineText))
                return MFDataType.MFDatatypeMultiLineText;
            if (dataTypes.Contains(MFDataType.MFDatatypeLookup) && dataTypes.Contains(MFDataType.MFDatatypeMultiSelectLookup))
                return MFDataType.MFDatatypeMultiSelectLookup;

            return MFDataType.MFDatatypeUninitialized;
        }
    }
}
