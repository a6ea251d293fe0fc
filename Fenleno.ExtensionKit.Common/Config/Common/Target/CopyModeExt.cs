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
        SourceObject = 1,

        /// <summary>
        /// Files on the object itself, chosen by the target wildcards, are changed in place.
        /// </summary>
        Overwrite = 2,

        /// <summary>
        /// Content is taken from the latest version of the source object.
        /// </summary>
        LatestVersion = 3
    }
}
