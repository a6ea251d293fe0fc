namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    /// <summary>
    /// Occurrence kind.
    /// </summary>
    public enum Occurrence
    {
        /// <summary>
        /// Run once.
        /// </summary>
        Once = 0,

        /// <summary>
        /// Repeated on hourly basis.
        /// </summary>
        Hourly = 1,

        /// <summary>
        /// Repeated on daily basis.
        /// </summary>
        Daily = 2,

        /// <summary>
        /// Repeated on weekly basis.
        /// </summary>
        Weekly = 3,

        /// <summary>
        /// Repeated on monthly basis.
        /// </summary>
        Monthly = 4,

        /// <summary>
        /// Repeated on yearly basis.
        /// </summary>
        Yearly = 5,

        /// <summary>
        /// Repeated according to a cron expression.
        /// </summary>
        Cron = 6
    }

    /// <summary>
    /// Specified a non-working day occurrence.
    /// </summary>
    public enum NonWorkingDayType
    {
        /// <summary>
        /// Weekly interval.
        /// </summary>
        Weekly = 0,

        /// <summary>
        /// Monthly interval.
        /// </summary>
        Monthly = 1,

        /// <summary>
        /// Yearly interval.
        /// </summary>
        Yearly = 2,

        /// <summary>
        /// Single, non recurring.
        /// </summary>
        Once = 3,

        /// <summary>
        /// Holiday.
        /// </summary>
        Holiday = 4
    }
}

namespace Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger
{
    /// <summary>
    /// Represent the day of month type.
    /// </summary>
    public enum DayOfMonthType
    {
        /// <summary>
        /// Specific date type (e.g. 22nd day).
        /// </summary>
        SpecificDate = 0,
        /// <summary>
        /// Specific weeday type (e.g. first Monday).
        /// </summary>
        SpecificWeekday = 1

    }

    /// <summary>
    /// Represents the week of month.
    /// </summary>
    public enum WeekOfMonth
    {
        /// <summary>
        /// First.
        /// </summary>
        First = 0,
        /// <summary>
        /// Second.
        /// </summary>
        Second = 1,
        /// <summary>
        /// Third.
        /// </summary>
        Third = 2,
        /// <summary>
        /// Fourth.
        /// </summary>
        Fourth = 3,
        /// <summary>
        /// Fifth.
        /// </summary>
        Fifth = 4,
        /// <summary>
        /// Last.
        /// </summary>
        Last = 5
    }
}
