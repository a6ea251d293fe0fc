/*
 * Lists schedule repeat intervals; Once is 0, so an unset value of this type means a single run.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger
{
    public enum TimeInterval
    {
        Once = 0,
        Hourly = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        Yearly = 5
    }
}
