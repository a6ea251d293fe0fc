/*
 * Multiplies int, long or decimal sequences and skips null entries. It rejects lookup and
 * multi-select lookup inputs by throwing. NumericFunction picks the overload from the source data
 * type, converts each typed value first, and rounds decimal products afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
    using Lookup = MFilesAPI.Lookup;
    /// <summary>
    /// Represents a function that multiplies.
    /// </summary>
    public class Multiply : NumericFunction
    {
        /// <summary>
        /// Returns null only when the sequence itself is null. Null items are dropped, so [2, null,
        /// 3] gives 6. With no non-null items, FirstOrDefault gives 0 rather than null, and a
        /// single item is returned unchanged.
        /// </summary>
        public override int? Calculate(IEnumerable<int?> values)
        {
            if (values == null) return null;

            var intValues = values.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (intValues.Length <= 1)
            {
                return intValues.FirstOrDefault();
            }

            int total = intValues[0];
            for (int i = 1; i < intValues.Length; i++)
            {
                total *= intValues[i];
            }

            return total;
        }

        /// <summary>
        /// Follows the same steps as the int overload, but multiplies in long arithmetic.
        /// </summary>
        public override long? Calculate(IEnumerable<long?> values)
        {
            if (values == null) return null;

            var intValues = values.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (intValues.Length <= 1)
            {
                return intValues.FirstOrDefault();
            }

            long total = intValues[0];
            for (int i = 1; i < intValues.Length; i++)
            {
                total *= intValues[i];
            }

            return total;
        }

        /// <summary>
        /// Decimal multiplication throws OverflowException if the product leaves the decimal range.
        /// This method does not round; NumericFunction.Calculate rounds the product afterwards.
        /// </summary>
        override protected decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            if (values == null) return null;

            var intValues = values.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (intValues.Length <= 1)
            {
                return intValues.FirstOrDefault();
            }

            decimal total = intValues[0];
            for (int i = 1; i < intValues.Length; i++)
            {
                total *= intValues[i];
            }

            return total;

        }

        /// <summary>
        /// Throwing here makes NumericFunction.Calculate fail whenever the source values are
        /// lookups.
        /// </summary>
        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues)
        {
            throw new Exception(this.GetType().Name + " function is not supported for lookup properties.");
        }

        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues)
        {
            throw new Exception(this.GetType().Name + " function is not supported for multi select lookup properties.");

        }
    }
}
