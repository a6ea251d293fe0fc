/*
 * How often a scheduled trigger repeats, from once up to monthly.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common.ScheduledTrigger
{
    public enum TimeInterval
    {
        Once = 0,
        Hourly = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4
    }
}
