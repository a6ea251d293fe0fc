/*
 * Implements subtraction for the integer, 64-bit and decimal paths that NumericFunction dispatches
 * to by source data type. Each path filters out nulls into an array and subtracts the later
 * elements from the first. Lookup and multi-select lookup inputs are refused with an exception, so
 * the base class never reaches its lookup id handling for this function.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
    using Lookup = MFilesAPI.Lookup;
    /// <summary>
    /// Subtracts every later non-null value from the first, so 10, 3, 2 gives 5; order of the input
    /// decides the result.
    /// </summary>
    public class Subtract : NumericFunction
    {
        public override int? Calculate(IEnumerable<int?> values)
        {
            var vals = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            // With one value it is returned unchanged; with none, FirstOrDefault gives 0, not
            // null, while a null input stays null.
            if (vals == null || vals.Count() <= 1)
                return vals?.FirstOrDefault();
            else
            {
                // Unless overflow checking is enabled for the build, a result beyond the int range
                // wraps around instead of throwing.
                var result = vals[0];
                for (int i = 1; i < vals.Length; i++)
                    result -= vals[i];

                return result;
            }
        }

        public override long? Calculate(IEnumerable<long?> values)
        {
            var vals = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (vals == null || vals.Count() <= 1)
                return vals?.FirstOrDefault();
            else
            {
                var result = vals[0];
                for (int i = 1; i < vals.Length; i++)
                    result -= vals[i];

                return result;
            }
        }

        /// <summary>
        /// Works on full-precision decimals, and NumericFunction's public decimal Calculate rounds
        /// this result to two places afterwards. For example, 5.555 minus 1 gives 4.555, which
        /// becomes 4.56.
        /// </summary>
        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            var vals = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (vals == null || vals.Count() <= 1)
                return vals?.FirstOrDefault();
            else
            {
                var result = vals[0];
                for (int i = 1; i < vals.Length; i++)
                    result -= vals[i];

                return result;
            }
        }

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
