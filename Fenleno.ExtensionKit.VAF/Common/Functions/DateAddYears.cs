/*
 * Shifts by years through AddYears, so February 29 plus 1 becomes February 28; a null date passes
 * through unchanged.
 */
using MFilesAPI;
using System;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public class DateAddYears : DateAdd
    {
        public override DateTime? Add(DateTime? dt, int value)
        {
            if (dt == null)
                return dt;
            DateTime dateTime = dt.Value;
            return new DateTime?(dateTime.AddYears(value));
        }
    }
}
