/*
 * Applies a chain of percentages: nulls are dropped, the first remaining value is the base, and
 * each later value is taken as a percent of the running result, so 200, 50, 10 gives 100 and then
 * 10. The three numeric overloads repeat these steps, and lookup inputs throw an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
    using Lookup = MFilesAPI.Lookup;
    public class Percent : NumericFunction
    {
        public override int? Calculate(IEnumerable<int?> values)
        {
            var vals = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            // A null sequence, or fewer than two non-null values, yields null because there is
            // nothing to take a percent of.
            if (vals == null || vals.Count() < 2)
                return null;
            else
            {
                // Working in double keeps a fractional step, such as 33 then 50 giving 16.5, until
                // the final cast.
                double result = vals[0];
                for (int i = 1; i < vals.Length; i++)
                    result = (result / 100) * vals[i];

                // The cast truncates toward zero, so 16.5 becomes 16.
                return (int)result;
            }
        }

        public override long? Calculate(IEnumerable<long?> values)
        {
            var vals = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (vals == null || vals.Count() < 2)
                return null;
            else
            {
                double result = vals[0];
                for (int i = 1; i < vals.Length; i++)
                    result = (result / 100) * vals[i];

                return (long)result;
            }
        }

        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            var vals = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();
            if (vals == null || vals.Count() < 2)
                return null;
            else
            {
                // Decimal arithmetic keeps the fraction, so 33 then 50 returns 16.5.
                var result = vals[0];
                for (int i = 1; i < vals.Length; i++)
                    result = (result / 100) * vals[i];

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
