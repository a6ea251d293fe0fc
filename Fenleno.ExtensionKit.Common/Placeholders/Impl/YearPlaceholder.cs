/*
 * Expands to the current local year as a plain number string, with no month or day.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    /// <inherit />
    public class YearPlaceholder : CommonTextPlaceholderBase
    {
        /// <inheritdoc />
        protected override string GetValue()
        {
            return DateTime.Today.Year.ToString();
        }
    }
}
