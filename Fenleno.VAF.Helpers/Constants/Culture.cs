/*
 * Captures culture-dependent number and date formats once, from the culture that is current when
 * the class is first used. It can also switch the calling thread to the user's default culture,
 * found by reflection. The fields are not refreshed after such a switch.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace Fenleno.VAF.Helpers.Constants
{
    public static class Culture
    {
        /// <summary>
        /// These static readonly values are read at type initialization and keep that culture even
        /// if the thread culture changes later.
        /// </summary>
        public static readonly CultureInfo Current = CultureInfo.CurrentCulture;
        public static readonly string DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        public static readonly string DecimalFormat = "0.00";
        public static readonly string DatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        public static readonly string TimePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
        /// <summary>
        /// The sortable pattern is the same for every culture, unlike the two patterns above.
        /// </summary>
        public static readonly string DateTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.SortableDateTimePattern;

        public static void SetThreadCultureToUserCulture()
        {
            // Any failure leaves the thread culture unchanged, because the catch below swallows
            // every exception.
            try
            {
                // The property is non-public, so a runtime without it gives null and the method
                // returns without changing anything.
                PropertyInfo getUserDefaultCultureMethodInfo = typeof(CultureInfo).GetProperty("UserDefaultCulture", BindingFlags.NonPublic | BindingFlags.Static);
                if (getUserDefaultCultureMethodInfo == null)
                {
                    return;
                }

                var userCulture = (CultureInfo)getUserDefaultCultureMethodInfo.GetValue(null);
                if (userCulture != null)
                {
                    // Sets both the formatting culture and the UI culture, and only for the
                    // current thread.
                    Thread.CurrentThread.CurrentCulture = userCulture;
                    Thread.CurrentThread.CurrentUICulture = userCulture;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
