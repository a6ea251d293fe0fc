/*
 * Averages a sequence of nullable numbers for int, long and decimal inputs. Lookup and
 * multi-select lookup inputs are rejected with an exception.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    public class Average : NumericFunction
    {
        public override int? Calculate(IEnumerable<int?> values)
        {
            if (values != null)
            {
                // Enumerable.Average skips null entries and returns null when no entry has a
                // value, so an empty or all-null sequence falls through to null.
                double? result = values.Average();
                // The cast truncates toward zero, so values 1 and 2 average to 1.5 and the method
                // returns 1.
                if (result != null)
                    return (int)result;
            }
            return null;
        }
        
        public override long? Calculate(IEnumerable<long?> values)
        {
            if (values != null)
            {
                double? result = values.Average();
                if (result != null)
                    return (long)result;
            }
            return null;
        }
        
        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values)
        {
            return values?.Average();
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
