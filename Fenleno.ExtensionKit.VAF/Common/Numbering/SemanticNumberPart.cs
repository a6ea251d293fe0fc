namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    /// <summary>
    /// Denotes a single part in the version string.
    /// </summary>
    public enum SemanticNumberPart
    {
        /// <summary>
        /// First part (the bit before the first period)
        /// </summary>
        Major,

        /// <summary>
        /// Second part (the bit after the first period but before the second period)
        /// </summary>
        Minor,

        /// <summary>
        /// Third part (the bit after the second period) OR all parts after the major/minor.
        /// </summary>
        Patch,
    }
}
