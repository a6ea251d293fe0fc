/*
 * Expands to the date one year before today as invariant yyyy-MM-dd; starting from 29 February,
 * AddYears gives 28 February.
 */
using System;
using System.Globalization;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    /// <inherit />
    public class LastYearPlaceholder : CommonTextPlaceholderBase
    {
        /// <inheritdoc />
        protected override string GetValue()
        {
            return DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
