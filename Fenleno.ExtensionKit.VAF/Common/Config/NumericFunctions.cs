namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    /// <summary>
    /// Numeric functions type.
    /// </summary>
    public enum NumericFunctions
    {
        /// <summary>
        /// Each name also appears in Function, the calculated-property enum.
        /// </summary>
        Sum,
        Multiply,
        Average
    }
}
