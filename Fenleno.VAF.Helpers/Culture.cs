using MFilesAPI;

using System;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace Fenleno.VAF.Helpers
{
    /// <summary>
    /// Provides the culture for the currently loaded user
    /// and strings that represents dates, times
    /// and decimals in the according culture.
    /// </summary>
    public static class Culture
    {
        /// <summary>
        /// The separator for decimalnumbers of the currently loaded user.
        /// </summary>
        public static string DecimalSeparator =
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToString();

        /// <summary>
        /// The format pattern for decimalnumbers of the currently loaded user.
        /// </summary>
        public static string DecimalFormat =
            "0.00";

        /// <summary>
        /// The format pattern for date of the currently loaded user.
        /// </summary>
        public static string DatePattern =
            CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

        /// <summary>
        /// The format pattern for time of the currently loaded user.
        /// </summary>
        public static string TimePattern =
            CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

        /// <summary>
        /// The format pattern for date and time of the currently loaded user.
        /// </summary>
        public static string DateTimePattern =
            CultureInfo.CurrentCulture.DateTimeFormat.SortableDateTimePattern;

        /// <summary>
        /// Set the culture of the current thread to the culture of the currently
        /// loaded user.
        /// </summary>
        public static void SetThreadCultureToUserCulture()
        {
            // Any reflection or assignment failure is swallowed, so the thread keeps whatever
            // culture it had.
            try
            {
                // UserDefaultCulture is a non-public static member of CultureInfo, so it can only
                // be reached by reflection and may be absent on some runtimes.
                PropertyInfo userDefaultCultureProperty = typeof(CultureInfo).GetProperty(
                    "UserDefaultCulture",
                    BindingFlags.Static | BindingFlags.NonPublic);

                // Without the property, the thread culture is left untouched.
                if (userDefaultCultureProperty == null)
                    return;

                // A value that is not a CultureInfo becomes null here, and the assignment below
                // then throws into the empty catch.
                CultureInfo culture =
                        userDefaultCultureProperty.GetValue(null) as CultureInfo;

                // Only the thread culture changes. The static patterns of this class were read
                // when the class was initialized and keep their values.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (Exception)
            { }
        }        
    }
}
