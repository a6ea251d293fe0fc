// Stand-in for the VAF's timestamp conversion used on TaskInfo.ActivationTimestamp (VaultApplication.RecalculationAndDigestTasks):
// ToDateTime(kind). The in-memory task manager keeps activation times as UTC DateTime values, so the
// conversion gives that instant in the requested kind (Local: the server's local time).
using System;

namespace MFiles.VAF.Common
{
    public static partial class TimestampExtensions
    {
        public static DateTime ToDateTime(this DateTime timestamp, DateTimeKind kind)
        {
            var utc = timestamp.Kind == DateTimeKind.Local ? timestamp.ToUniversalTime() : DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : DateTime.SpecifyKind(utc, kind);
        }
    }
}
