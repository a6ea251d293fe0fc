/*
 * Subtracts each later value from the first, left to right, for integer, large integer and decimal
 * inputs, dropping empty entries first; NumericFunction chooses the overload by data type, and
 * lookup inputs throw.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    public class Subtract : NumericFunction
    {
        /// <summary>
        /// Null entries are dropped, and a single remaining value is returned unchanged.
        /// </summary>
        public override int? Calculate(IEnumerable<int?> values)
        {
            // Filtering before indexing makes index 0 the first non-empty entry, so [null, 10, 3]
            // is treated as [10, 3] and gives 7.
            var result = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (result == null || result.Count() <= 1)
                return result?.Select(v => (int?)v).FirstOrDefault();

            var val = result[0];
            // Left fold: [10, 3, 2] gives (10 - 3) - 2 = 5, not 10 - (3 - 2).
            for (var i = 1; i < result.Length; i++)
                val -= result[i];

            return val;
        }
        
        public override long? Calculate(IEnumerable<long?> values)
        {
            var result = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (result == null || result.Count() <= 1)
                return result?.Select(v => (long?)v).FirstOrDefault();

            var val = result[0];
            for (var i = 1; i < result.Length; i++)
                val -= result[i];

            return val;
        }
        
        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            var result = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (result == null || result.Count() <= 1)
                return result?.Select(v => (decimal?)v).FirstOrDefault();

            // The decimal difference is returned unrounded; NumericFunction's public decimal
            // overload rounds it to two places afterwards.
            decimal val = result[0];
            for (var i = 1; i < result.Length; i++)
                val -= result[i];

            return val;
        }
        
        /// <summary>
        /// Lookup properties hold references rather than numbers, so these functions always throw
        /// for them.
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
