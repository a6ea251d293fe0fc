using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Date
{
    /// <summary>
    /// The date add months function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Date.DateAdd" />
    public class DateAddMonths : DateAdd
    {
        /// <summary>
        /// Adds the months.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="value">The value.</param>
        /// <returns>The result as nullable DateTime.</returns>
        public override DateTime? Add(DateTime? dt, int value)
        {
            // The day is clamped to the end of the target month, e.g. January 31 plus one month
            // gives February 28 or 29.
            return dt?.AddMonths(value);
        }
    }
}
