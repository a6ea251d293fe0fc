namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    /// <summary>
    /// Represents the months of the year.
    /// </summary>
    public enum Month
    {
        /// <summary>
        /// The January
        /// </summary>
        January = 1,

        /// <summary>
        /// The february
        /// </summary>
        February = 2,

        /// <summary>
        /// The march
        /// </summary>
        March = 3,

        /// <summary>
        /// The april
        /// </summary>
        April = 4,

        /// <summary>
        /// The may
        /// </summary>
        May = 5,

        /// <summary>
        /// The june
        /// </summary>
        June = 6,

        /// <summary>
        /// The july
        /// </summary>
        July = 7,

        /// <summary>
        /// The august
        /// </summary>
        August = 8,

        /// <summary>
        /// The september
        /// </summary>
        September = 9,

        /// <summary>
        /// The october
        /// </summary>
        October = 10,

        /// <summary>
        /// The november
        /// </summary>
        November = 11,

        /// <summary>
        /// The december
        /// </summary>
        December = 12,
    }
}
