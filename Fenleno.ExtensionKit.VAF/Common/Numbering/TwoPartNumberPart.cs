namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    /// <summary>
    /// Denotes a single part in the version string.
    /// </summary>
    public enum TwoPartNumberPart
    {
        /// <summary>
        /// First part (the bit before the first period)
        /// </summary>
        Major,

        /// <summary>
        /// Second part (the bit after the first period but before the second period)
        /// </summary>
        Minor
    }
}
