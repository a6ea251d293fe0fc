namespace Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection
{
    /// <summary>
    /// Skip is 0 and is the default, so duplicates are left untouched unless another behaviour is
    /// configured.
    /// </summary>
    public enum DuplicateObjectBehavior
    {
        /// <summary>
        /// Skip duplicates (do not do anything with object).
        /// </summary>
        Skip = 0,

        /// <summary>
        /// Overwrite duplicates (update any value changed).
        /// </summary>
        Overwrite = 1,

        /// <summary>
        /// Create new anyway.
        /// </summary>
        CreateNew = 2
    }
}
