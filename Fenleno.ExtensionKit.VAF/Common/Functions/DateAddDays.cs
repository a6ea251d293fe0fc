/*
 * Adds a whole number of days to an optional date, and a null date passes through unchanged.
 */
using Fenleno.ExtensionKit.VAF.Common.Config;
using System;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public class DateAddDays : DateAdd
    {
        public override DateTime? Add(DateTime? dt, int value)
        {
            if (!dt.HasValue)
                return dt;

            var retValue = dt.Value.AddDays(value);
            return retValue;
        }
    }
}
