/*
 * Chains percentages for int, long and decimal inputs. The first non-null value is the base, and
 * each later value is applied as a percent of the running result. Lookup inputs are rejected with
 * an exception.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    public class Percent : NumericFunction
    {
        public override int? Calculate(IEnumerable<int?> values)
        {
            var result = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            // Nulls are dropped first. Fewer than two remaining values gives null, because there
            // is no percent to apply to the base.
            if (result == null || result.Count() < 2)
                return null;

            double val = result[0];
            // Example with 200, 50, 10: 200 / 100 * 50 = 100, then 100 / 100 * 10 = 10.
            for (var i = 1; i < result.Length; i++)
                val = val / 100 * result[i];

            // The double result is truncated toward zero, so 12.9 becomes 12.
            return (int)val;
        }
        
        public override long? Calculate(IEnumerable<long?> values)
        {
            var result = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (result == null || result.Count() < 2)
                return null;

            double val = result[0];
            for (var i = 1; i < result.Length; i++)
                val = val / 100 * result[i];

            return (long)val;
        }
        
        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            var result = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (result == null || result.Count() < 2)
                return null;

            // Works in decimal throughout, so it never passes through the double conversion used
            // by the int and long overloads.
            decimal val = result[0];
            for (var i = 1; i < result.Length; i++)
                val = val / 100 * result[i];

            return val;
        }
        
        /// <summary>
        /// Throws instead of returning, so callers must not route lookup properties to this
        /// function.
        /// </summary>
        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues)
        {
            throw new System.Exception(GetType().Name + " function is not supported for lookup properties.");
        }
        
        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues)
        {
            throw new System.Exception(GetType().Name + " function is not supported for multi select lookup properties.");
        }
    }
}
