/*
 * Shifts by months through AddMonths, which clamps the day, so January 31 plus 1 gives February's
 * last day; a null date passes through.
 */
using MFilesAPI;
using System;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public class DateAddMonths : DateAdd
    {
        public override DateTime? Add(DateTime? dt, int value)
        {
            if (dt == null)
                return dt;
            DateTime dateTime = dt.Value;
            return new DateTime?(dateTime.AddMonths(value));
        }
    }
}
