/*
 * Contract computing one nullable result from a sequence of nullable int, long or decimal values.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
    public interface INumericFunction
    {
        int? Calculate(IEnumerable<int?> values);

        long? Calculate(IEnumerable<long?> values);

        decimal? Calculate(IEnumerable<decimal?> values);
    }
}
