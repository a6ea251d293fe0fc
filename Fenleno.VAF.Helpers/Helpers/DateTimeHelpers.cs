/*
 * Provides date conversions: one trims a DateTime to midnight, the other turns an M-Files
 * Timestamp into a DateTime to the second, or null.
 */
using MFilesAPI;
using System;

namespace Fenleno.VAF.Helpers.Helpers
{
    public static class DateTimeHelpers
    {
        public static DateTime ToDate(this DateTime ts)
        {
            // The result always has Kind Unspecified, whatever the Kind of the input.
            return new DateTime(ts.Year, ts.Month, ts.Day, 0, 0, 0);
        }

        public static DateTime? ToDateTimeSecondPrecision(this Timestamp ts)
        {
            try
            {
                return ts != null ? new DateTime(ts.Year, ts.Month, ts.Day, ts.Hour, ts.Minute, ts.Second) : (DateTime?)null;
            }
            catch (Exception)
            {
                // Out-of-range parts, such as month 0, make the constructor throw; the caller then
                // gets null.
                return null;
            }
        }
    }
}
