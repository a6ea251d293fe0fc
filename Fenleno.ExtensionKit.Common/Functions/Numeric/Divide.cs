/*
 * Divides the first non-null value by each following value in turn, and returns null as soon as a
 * divisor is zero. The int and long overloads divide in double and truncate the result, the
 * decimal overload stays in decimal, and lookup inputs throw.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric {
    using Lookup = MFilesAPI.Lookup;
    public class Divide : NumericFunction {
        public override int? Calculate(IEnumerable<int?> values) {
            // Null entries are dropped before dividing, so they are not divisors and do not shift
            // the order of the rest.
            var valuesArr = values?.Where(i => i != null).Select(i => i.Value).ToArray();

            if (valuesArr == null || valuesArr.Count() <= 1) {
                // A null input gives null and a single value is returned as it is; an empty or
                // all-null input gives 0, because FirstOrDefault on a non-nullable array yields
                // the default.
                return valuesArr?.FirstOrDefault();
            }

            // Dividing in double keeps fractions between steps: 100, 8, 2 gives 12.5 and then
            // 6.25, which is truncated to 6 on return.
            var value = (double)valuesArr[0];

            for (var x = 1; x < valuesArr.Length; x++) {
                if (valuesArr[x] == 0) {
                    return null;
                }

                value /= valuesArr[x];
            }

            return (int) value;
        }

        public override long? Calculate(IEnumerable<long?> values) {
            var valuesArr = values?.Where(i => i != null).Select(i => i.Value).ToArray();

            if (valuesArr == null || valuesArr.Count() <= 1) {
                return valuesArr?.FirstOrDefault();
            }

            var value = (double)valuesArr[0];

            for (var x = 1; x < valuesArr.Length; x++) {
                if (valuesArr[x] == 0) {
                    return null;
                }

                value /= valuesArr[x];
            }

            return (long) value;
        }

        protected override decimal? CalculateDecimal(IEnumerable<decimal?> values) {
            var valuesArr = values?.Where(i => i != null).Select(i => i.Value).ToArray();

            if (valuesArr == null || valuesArr.Count() <= 1) {
                return valuesArr?.FirstOrDefault();
            }

            // Decimal division keeps the fraction, so 7 and 2 give 3.5 rather than 3.
            var value = valuesArr[0];

            for (var x = 1; x < valuesArr.Length; x++) {
                if (valuesArr[x] == decimal.Zero) {
                    return null;
                }

                value /= valuesArr[x];
            }

            return value;
        }

        public override IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues) {
            throw new System.Exception(GetType().Name + " function is not supported for lookup properties.");
        }

        public override IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues) {
            throw new System.Exception(GetType().Name + " function is not supported for multi select lookup properties.");
        }
    }
}
