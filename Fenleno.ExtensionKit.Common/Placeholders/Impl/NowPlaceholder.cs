/*
 * Expands to the current local date and time in the current culture's default format, so the text
 * varies with server locale.
 */
using System;
using System.Globalization;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    /// <inherit />
    public class NowPlaceholder : CommonTextPlaceholderBase
    {
        /// <inheritdoc />
        protected override string GetValue()
        {
            return DateTime.Now.ToString(CultureInfo.CurrentCulture);
        }
    }
}
