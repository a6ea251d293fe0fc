/*
 * Expands to the date one month before today as invariant yyyy-MM-dd; starting from a 31st,
 * AddMonths clamps to the previous month's last day.
 */
using System;
using System.Globalization;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    /// <inherit />
    public class LastMonthPlaceholder : CommonTextPlaceholderBase
    {
        /// <inheritdoc />
        protected override string GetValue()
        {
            return DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
