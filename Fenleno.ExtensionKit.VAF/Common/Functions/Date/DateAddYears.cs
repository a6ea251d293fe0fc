using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Date
{
    /// <summary>
    /// The date add years function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Date.DateAdd" />
    public class DateAddYears : DateAdd
    {
        /// <summary>
        /// Adds the years.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="value">The value.</param>
        /// <returns>The result as nullable DateTime.</returns>
        public override DateTime? Add(DateTime? dt, int value)
        {
            // February 29 plus one year gives February 28, because the target year has no leap
            // day.
            return dt?.AddYears(value);
        }
    }
}
