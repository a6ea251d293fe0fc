/*
 * Divides the first non-null value by each later one in turn, with int, long and decimal versions
 * that follow one pattern: nulls are dropped, a single value passes through unchanged, and any
 * zero divisor makes the whole result null. The int and long versions divide in double and
 * truncate the final quotient toward zero. The decimal version divides exactly and leaves rounding
 * to the base class. Lookup inputs are rejected with an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Function.Interfaces;
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    public class Divide : NumericFunction
    {
        public override int? Calculate(IEnumerable<int?> values)
        {
            var zeroFound = false;
            // Nulls are filtered out before dividing, so [10, null, 2] gives 5, not null.
            var valuesArray = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();

            // A single value is returned unchanged, and a null sequence gives null; if every value
            // is null the array is empty, which also gives null.
            if(valuesArray == null || valuesArray.Count() <= 1)
            {
                return valuesArray?.Select(v => (int?)v).FirstOrDefault();
            }

            // Dividing in double keeps fractions between steps, and only the cast at the end
            // truncates: [7, 2] gives 3.5, returned as 3, and -3.5 becomes -3.
            var result = (double)valuesArray[0];

            for (int i = 1; i < valuesArray.Length; i++)
            {
                // Only divisors are checked, so a zero first value is allowed: [0, 5] gives 0.
                if (valuesArray[i] == 0)
                {
                    zeroFound = true;
                    break;
                }
                result /= valuesArray[i];
            }

            return zeroFound ? default(int?) : new int?((int)result);
        }

        public override long? Calculate(IEnumerable<long?> values)
        {
            var zeroFound = false;
            var valuesArray = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();

            if (valuesArray == null || valuesArray.Count() <= 1)
            {
                return valuesArray?.Select(v => (long?)v).FirstOrDefault();
            }

            var result = (double)valuesArray[0];

            for (int i = 1; i < valuesArray.Length; i++)
            {
                if (valuesArray[i] == 0)
                {
                    zeroFound = true;
                    break;
                }
                result /= valuesArray[i];
            }

            return zeroFound ? default(long?) : new long?((long)result);
        }

        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            var zeroFound = false;
            var valuesArray = values?.Where(i => i.HasValue).Select(i => i.Value).ToArray();

            if (valuesArray == null || valuesArray.Count() <= 1)
            {
                return valuesArray?.Select(v => (decimal?)v).FirstOrDefault();
            }

            // No conversion is needed here, so fractions are exact, e.g. [10, 4] gives 2.5 before
            // the base class rounds it.
            var result = (decimal)valuesArray[0];

            for (int i = 1; i < valuesArray.Length; i++)
            {
                if (valuesArray[i] == decimal.Zero)
                {
                    zeroFound = true;
                    break;
                }
                result /= valuesArray[i];
            }

            return zeroFound ? default(decimal?) : new decimal?(result);
        }

        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues)
        {
            // Both lookup entry points throw, so Divide on a lookup or multi-select lookup
            // property fails when NumericFunction.Calculate dispatches to them.
            throw new Exception(this.GetType().Name + " function is not supported for lookup properties.");
        }

        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues)
        {
            throw new Exception(this.GetType().Name + " function is not supported for multi select lookup properties.");
        }
    }
}
