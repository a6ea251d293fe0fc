namespace Fenleno.ExtensionKit.VAF.Config.CalculatedProperties
{
    /// <summary>
    /// Supported calculation functions
    /// </summary>
    public enum Function
    {
        Sum,            //Sum
        Subtract,       //Subtract
        Multiply,       //Multiply
        Divide,         //Divide
        Average,        //Average
        Percent,        //Percent
        /// <summary>
        /// Count and the functions after it are not numeric-only; the string functions apply to
        /// text.
        /// </summary>
        Count,
        Min,
        Max,
        First,
        Last,
        Concatenate,
        ToLower,
        ToUpper,
        /// <summary>
        /// Invariant variants ignore the server culture, so results do not change between machines.
        /// </summary>
        ToLowerInvariant,
        ToUpperInvariant
    }
}
