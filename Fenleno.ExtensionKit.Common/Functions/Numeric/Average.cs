/*
 * Averages nullable numeric values; the int and long overloads truncate the mean toward zero, the
 * decimal overload keeps it exact, and lookup inputs are rejected with an exception.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric {
    using Lookup = MFilesAPI.Lookup;
    public class Average : NumericFunction {
        public override int? Calculate(IEnumerable<int?> values) {
            // LINQ Average skips null entries and returns null when none remain; for example 1 and
            // 2 give 1.5, which the cast truncates to 1.
            return (int?)values?.Average();
        }

        public override long? Calculate(IEnumerable<long?> values) {
            return (long?)values?.Average();
        }

        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values) {
            return values?.Average();
        }

        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues) {
            throw new System.Exception(GetType().Name + " function is not supported for lookup properties.");
        }

        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues) {
            throw new System.Exception(GetType().Name + " function is not supported for multi select lookup properties.");
        }
    }
}
