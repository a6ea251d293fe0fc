using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    /// <summary>
    /// The (number) sum function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.NumericFunction" />
    public class Sum : NumericFunction
    {
        /// <summary>
        /// Calculates the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>The sum as nullable Int32.</returns>
        public override int? Calculate(IEnumerable<int?> values)
        {
            // Nullable Sum skips null entries and returns 0 when every entry is null or the
            // sequence is empty; only a null sequence returns null.
            return values?.Sum();
        }

        /// <summary>
        /// Calculates the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>The sum as nullable Int64.</returns>
        public override long? Calculate(IEnumerable<long?> values)
        {
            // Int64 Sum is computed in a checked context and throws OverflowException instead of
            // wrapping.
            return values?.Sum();
        }

        /// <summary>
        /// Calculates the decimal.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>The sum as nullable decimal.</returns>
        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            // Decimal Sum throws OverflowException when the total is out of range.
            return values?.Sum();
        }

        /// <summary>
        /// Calculates the lookup value.
        /// </summary>
        /// <param name="typedValues">The typed values.</param>
        /// <returns>
        /// The lookup result.
        /// </returns>
        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues)
        {
            // For lookups, summing means collecting every selected item; the result is lazy and
            // re-reads the typed values each time it is enumerated.
            return typedValues?.Select(v => v.GetValueAsLookup());
        }

        /// <summary>
        /// Calculates the multi select lookups value.
        /// </summary>
        /// <param name="typedValues">The typed values.</param>
        /// <returns>
        /// The lookup result.
        /// </returns>
        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues)
        {
            // Multi-select values are flattened into one sequence, keeping duplicates and input
            // order.
            return typedValues?.SelectMany(v => v.GetValueAsLookups().Cast<Lookup>());
        }
    }
}
