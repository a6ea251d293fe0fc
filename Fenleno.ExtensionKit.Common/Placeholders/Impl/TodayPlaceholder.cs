/*
 * Expands to today's date in the current culture's short date pattern, unlike the invariant
 * yyyy-MM-dd siblings.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    /// <inherit />
    public class TodayPlaceholder : CommonTextPlaceholderBase
    {
        /// <inheritdoc />
        protected override string GetValue()
        {
            return DateTime.Today.ToShortDateString();
        }
    }
}
