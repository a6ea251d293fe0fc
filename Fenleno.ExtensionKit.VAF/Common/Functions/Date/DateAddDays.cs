using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Date
{
    /// <summary>
    /// The date add days function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Date.DateAdd" />
    public class DateAddDays : DateAdd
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
            // A null date stays null; a negative value moves the date backwards.
            return dt?.AddDays(value);
        }
    }
}
