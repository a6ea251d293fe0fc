namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents the possible date functions.
    /// </summary>
    public enum DateFunctions
    {
        /// <summary>
        /// Add hours to the given date.
        /// </summary>
        AddHours = 0,

        /// <summary>
        /// Add days to the given date.
        /// </summary>
        AddDays = 1,

        /// <summary>
        /// Add months to the given date.
        /// </summary>
        AddMonths = 2,

        /// <summary>
        /// Add years to the given date.
        /// </summary>
        AddYears = 3
    }
}
