/*
 * Schedule intervals, from a single run through hourly, daily, weekly and monthly.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum TimeInterval
    {
        Once,
        Hourly,
        Daily,
        Weekly,
        Monthly,
    }
}
