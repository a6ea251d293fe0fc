using MFilesAPI;
using System;

namespace Fenleno.VAF.Helpers
{
    /// <summary>
    /// Extension methods that drop time parts from DateTime and Timestamp values.
    /// </summary>
    public static class DateTimeHelpers
    {
        /// <summary>
        /// Convert a <see cref="DateTime"/> to a <see cref="DateTime"/>
        /// without any precision of hours, minuntes or seconds.
        /// </summary>
        /// <param name="ts">The <see cref="DateTime"/> to convert.</param>
        /// <returns>The converted <see cref="DateTime"/>.</returns>
        public static DateTime ToDate(this DateTime ts)
        {
            // The result's Kind is always Unspecified, whatever the Kind of ts.
            return new DateTime(ts.Year, ts.Month, ts.Day, 0, 0, 0);
        }

        /// <summary>
        /// Convert a <see cref="Timestamp"/> to a <see cref="DateTime"/> in
        /// local time to a precision of seconds.
        /// </summary>
        /// <param name="ts">The <see cref="Timestamp"/> to convert to a <see cref="DateTime"/>.</param>
        /// <returns>The converted <see cref="DateTime"/>.</returns>
        public static DateTime? ToDateTimeSecondPrecision(this Timestamp ts)
        {
            try
            {
                // A component the DateTime constructor rejects, such as month 0, throws and is
                // reported as null instead.
                return new DateTime(
                    (int)ts.Year, (int)ts.Month, (int)ts.Day, (int)ts.Hour, (int)ts.Minute, (int)ts.Second);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Convert a <see cref="DateTime"/> to a <see cref="DateTime"/>
        /// without any precision of milliseconds.
        /// </summary>
        /// <param name="dt">The <see cref="DateTime"/> to convert.</param>
        /// <returns>The converted <see cref="DateTime"/>.</returns>
        public static DateTime ToDateTimeSecondPrecision(this DateTime dt)
        {
            // Milliseconds are dropped, so 10:15:30.750 becomes 10:15:30. Kind becomes
            // Unspecified.
            return new DateTime(
                dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        }
    }
}
