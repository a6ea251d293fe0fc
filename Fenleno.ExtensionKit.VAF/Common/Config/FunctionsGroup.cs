namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    /// <summary>
    /// Groups of functions: text, date, numeric.
    /// </summary>
    public enum FunctionsGroup
    {
        /// <summary>
        /// Text is member zero and therefore the default group.
        /// </summary>
        Text,
        Date,
        Numeric,
    }
}
