using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    /// <summary>
    /// Numeric calculation function - sum, subtract, multiply, divide, avg, percent
    /// </summary>
    public interface INumericFunction
    {
        /// <summary>
        /// Overloads exist for each nullable numeric type, so callers do not convert between them.
        /// </summary>
        int? Calculate(IEnumerable<int?> values);
        long? Calculate(IEnumerable<long?> values);
        decimal? Calculate(IEnumerable<decimal?> values);
    }
}
