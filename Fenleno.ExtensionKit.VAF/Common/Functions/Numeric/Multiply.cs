using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    /// <summary>
    /// The multiply function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.NumericFunction" />
    public class Multiply : NumericFunction
    {
        /// <summary>
        /// Calculates the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>
        /// The product as nullable Int32.
        /// </returns>
        public override int? Calculate(IEnumerable<int?> values)
        {
            // Null entries are dropped before multiplying, so an empty property is skipped instead
            // of zeroing the product; a null sequence stays null.
            var intValues = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            // With no values or a single value there is nothing to multiply: an empty array gives
            // 0 from FirstOrDefault, and one value is returned as is.
            if (intValues is null || intValues.Count() <= 1)
            {
                // A null input yields null; an input of only nulls yields 0, not null.
                return intValues?.FirstOrDefault();
            }
            else
            {
                // The first value seeds the product, e.g. {2, 3, 4} gives 2*3 = 6, then 6*4 = 24.
                var val = intValues[0];
                for (var i = 1; i < intValues.Length; i++)
                {
                    // Int32 multiplication here wraps around silently on overflow unless the build
                    // checks arithmetic.
                    val *= intValues[i];
                }
                return val;
            }
        }
        /// <summary>
        /// Calculates the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>
        /// The product as nullable Int64.
        /// </returns>
        public override long? Calculate(IEnumerable<long?> values)
        {
            // Same rules as the Int32 overload: nulls are skipped, a null sequence returns null,
            // and no values returns 0.
            var intValues = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (intValues is null || intValues.Count() <= 1)
            {
                return intValues?.FirstOrDefault();
            }
            else
            {
                var val = intValues[0];
                for (var i = 1; i < intValues.Length; i++)
                {
                    // Int64 products also wrap silently on overflow in an unchecked context.
                    val *= intValues[i];
                }
                return val;
            }
        }
        /// <summary>
        /// Calculates the decimal.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>
        /// The product as nullable decimal.
        /// </returns>
        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            // Decimal overload follows the same null, empty and single-value rules.
            var intValues = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (intValues is null || intValues.Count() <= 1)
            {
                return intValues?.FirstOrDefault();
            }
            else
            {
                var val = intValues[0];
                for (var i = 1; i < intValues.Length; i++)
                {
                    // Decimal multiplication throws OverflowException instead of wrapping when the
                    // product is out of range.
                    val *= intValues[i];
                }
                return val;
            }
        }

        /// <summary>
        /// Calculates the lookup value.
        /// </summary>
        /// <param name="typedValues">The typed values.</param>
        /// <returns>The lookup result.</returns>
        /// <exception cref="Exception">Multiply is not supported for lookup fields.</exception>
        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues)
        {
            // A product has no meaning for lookups, so the property type is rejected rather than
            // returning an empty result.
            throw new Exception($"{this.GetType().Name} function is not supported for lookup properties.");
        }

        /// <summary>
        /// Calculates the multi select lookups value.
        /// </summary>
        /// <param name="typedValues">The typed values.</param>
        /// <returns>The lookup result.</returns>
        /// <exception cref="Exception">Multiply is not supported for lookup fields.</exception>
        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues)
        {
            throw new Exception($"{this.GetType().Name} function is not supported for multi select lookup properties.");
        }
    }
}
