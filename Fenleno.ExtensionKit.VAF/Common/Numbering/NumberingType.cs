namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    /// <summary>
    /// Defines numbering type for version number.
    /// </summary>
    public enum NumberingType
    {
        /// <summary>
        /// Single part alphanumeric.
        /// </summary>
        Simple,

        /// <summary>
        /// Double part alphanumeric - ex. A.1.
        /// </summary>
        TwoPart,

        /// <summary>
        /// Triple part integer - ex. 1.0.0.
        /// </summary>
        Semantic,

        /// <summary>
        /// Format and integer bounds come from CustomNumberingConfig.
        /// </summary>
        Custom
    }
}
