namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents the possible numeric functions.
    /// </summary>
    public enum NumericFunctions
    {
        /// <summary>
        /// Sum numbers.
        /// </summary>
        Sum = 0,
        /// <summary>
        /// Subtract numbers.
        /// </summary>
        Subtract = 1,
        /// <summary>
        /// Multiply numbers.
        /// </summary>
        Multiply = 2,
        /// <summary>
        /// Divide numbers.
        /// </summary>
        Divide = 3,
        /// <summary>
        /// Average of numbers.
        /// </summary>
        Average = 4,
        /// <summary>
        /// Percent of number.
        /// </summary>
        Percent = 5
    }
}
