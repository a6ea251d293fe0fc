using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Date
{
    /// <summary>
    /// The date add hours function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Date.DateAdd" />
    public class DateAddHours : DateAdd
    {
        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The result as nullable DateTime.
        /// </returns>
        public override DateTime? Add(DateTime? dt, int value)
        {
            // Hours are added without time zone adjustment, so the shift is a plain
            // 24-hour-per-day offset.
            return dt?.AddHours(value);
        }
    }
}
