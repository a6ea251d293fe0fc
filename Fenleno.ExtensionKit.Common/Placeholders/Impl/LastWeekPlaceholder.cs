/*
 * Expands to the date seven days before today, formatted as yyyy-MM-dd with invariant culture so
 * the text does not vary with server locale.
 */
using System;
using System.Globalization;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    /// <inherit />
    public class LastWeekPlaceholder : CommonTextPlaceholderBase
    {
        /// <inheritdoc />
        protected override string GetValue()
        {
            return DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
