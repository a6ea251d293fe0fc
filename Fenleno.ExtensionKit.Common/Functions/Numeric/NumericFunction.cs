/*
 * Turns a list of M-Files typed values into one typed value of a target data type. It converts the
 * inputs to .NET numbers or lookup IDs, passes them to the subclass's abstract calculation, and
 * converts the result back through ConvertFromNetType. The source data type selects the path:
 * integer, 64-bit integer and floating values go to the matching numeric overload. Lookup and
 * multi-select lookup values go to the lookup methods and are reduced to distinct item IDs.
 * Floating results pass through a rounding step before conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
    using Lookup = MFilesAPI.Lookup;
    /// <summary>
    /// Represents a function that takes numeric values as parameters.
    /// </summary>
    public abstract class NumericFunction : Function, INumericFunction
    {
        /// <summary>
        /// A null or empty input list returns a NULL value of the target type without calling the
        /// subclass. Any source type outside the five handled cases throws.
        /// </summary>
        override public TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            var tvsList = values != null ? values.ToList() : null;
            if (tvsList == null) tvsList = new List<TypedValue>();
            if (!tvsList.Any())
            {
                var tv = new TypedValueClass();

                tv.SetValueToNULL(toDataType);

                return tv;
            }

            switch (fromDataType)
            {
                case MFDataType.MFDatatypeInteger:
                    var intResult = this.Calculate(tvsList.Select(v => ConvertToNetType.ToInt(v)));

                    // A null result yields a NULL value of the target type.
                    if (!intResult.HasValue) return NullValue(toDataType);
                    return ConvertFromNetType.ConvertTo(intResult.GetValueOrDefault(), toDataType, vault, toValueList);

                case MFDataType.MFDatatypeInteger64:
                    var longResult = this.Calculate(tvsList.Select(v => ConvertToNetType.ToLong(v)));

                    if (!longResult.HasValue) return NullValue(toDataType);
                    return ConvertFromNetType.ConvertTo(longResult.GetValueOrDefault(), toDataType, vault, toValueList);

                case MFDataType.MFDatatypeFloating:
                    // A list of decimal? binds to the public decimal overload below, so the
                    // subclass result is rounded before it is converted.
                    var decimalResult = this.Calculate(tvsList.Select(v => ConvertToNetType.ToDecimal(v)).ToList());

                    if (!decimalResult.HasValue) return NullValue(toDataType);
                    return ConvertFromNetType.ConvertTo(decimalResult.GetValueOrDefault(), toDataType, vault, toValueList);

                case MFDataType.MFDatatypeLookup:
                    var lookups = this.CalculateLookups(tvsList).Select(l => l.Item) ?? Enumerable.Empty<int>();

                    // The HashSet drops duplicate item IDs, so two values pointing at item 5 yield
                    // a single reference.
                    var distinctLookups = new HashSet<int>(lookups);

                    return ConvertFromNetType.ConvertTo(distinctLookups, toDataType, vault, toValueList, true);

                case MFDataType.MFDatatypeMultiSelectLookup:

                    var distinctMultiSelectLookups = new HashSet<int>();

                    var multiSelectLookups = this.CalculateMultiSelectLookups(tvsList);
                    // A null result from the subclass is treated the same as no lookups.
                    var multiSelectLookupIds = multiSelectLookups != null ? multiSelectLookups.Select(i => i.Item) : null;

                    multiSelectLookupIds = multiSelectLookupIds ?? Enumerable.Empty<int>();

                    foreach (var l in multiSelectLookupIds)
                    {
                        distinctMultiSelectLookups.Add(l);
                    }

                    return ConvertFromNetType.ConvertTo(distinctMultiSelectLookups, toDataType, vault, toValueList, true);

                default:
                    throw new Exception(string.Format("Sum function is not supported for properties of type {0}.", tvsList.FirstOrDefault()?.DataType));

            }
        }

        /// <summary>
        /// Rounds the subclass result to two decimals using Math.Round's default round-half-to-even
        /// mode, so 3.075 becomes 3.08 and 3.085 also becomes 3.08. After rounding, the fractional
        /// part is a multiple of 0.01, so the second check passes only when that part is zero.
        /// Math.Round then drops the trailing scale, turning 10.00 into 10.
        /// </summary>
        public decimal? Calculate(IEnumerable<decimal?> values)
        {
            var d = this.CalculateDecimal(values);

            if(d.HasValue)
            {
                d = Math.Round(d.Value, 2);
            }

            if(d.HasValue)
            {
                if(Math.Abs(d.Value % 1) < 0.01m)
                {
                    d = Math.Round(d.Value);
                }
            }

            return d;
        }

        /// <summary>
        /// Builds the NULL value that each numeric case returns when the subclass yields null.
        /// </summary>
        private static TypedValue NullValue(MFDataType dataType)
        {
            var tv = new TypedValueClass();
            tv.SetValueToNULL(dataType);
            return tv;
        }

        public abstract IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues);

        public abstract IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues);

        public abstract int? Calculate(IEnumerable<int?> values);

        public abstract long? Calculate(IEnumerable<long?> values);

        protected abstract decimal? CalculateDecimal(IEnumerable<decimal?> values);
    }
}
