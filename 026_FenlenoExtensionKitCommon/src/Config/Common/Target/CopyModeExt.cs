namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    /// <summary>
    /// Enum extension for copy mode.
    /// </summary>
    public enum CopyModeExt
    {
        /// <summary>
        /// Specify target has specified properties.
        /// </summary>
        SpecifyTargetObject = 0,

        /// <summary>
        /// Source object has specified properties.
        /// </summary>
        SourceObject = 1
    }
}
