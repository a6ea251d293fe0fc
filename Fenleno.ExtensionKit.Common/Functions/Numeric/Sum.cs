/*
 * Adds numeric values with LINQ and collects the lookups held by typed values, flattening
 * multi-select lists into one sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
    using Lookup = MFilesAPI.Lookup;
    public class Sum : NumericFunction
    {
        public override int? Calculate(IEnumerable<int?> values)
        {
            // Only a null sequence returns null; nulls inside it are skipped, and an empty or
            // all-null sequence sums to 0.
            if (values == null)
                return null;
            else
                return values.Sum();
        }

        public override long? Calculate(IEnumerable<long?> values)
        {
            if (values == null)
                return null;
            else
                return values.Sum();
        }

        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            if (values == null)
                return null;
            else
                return values.Sum();
        }

        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues)
        {
            return typedValues?.Select(v => v.GetValueAsLookup());
        }

        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues)
        {
            // Each typed value may hold several lookups, and they are concatenated in input order.
            return typedValues?.SelectMany(v => v.GetValueAsLookups().Cast<Lookup>());
        }
    }
}
