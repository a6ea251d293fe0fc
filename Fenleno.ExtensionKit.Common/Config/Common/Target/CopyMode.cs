namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    /// <summary>
    /// Represents the copy mode for the target object.
    /// </summary>
    public enum CopyMode
    {
        /// <summary>
        /// Copy from source to target.
        /// </summary>
        FromSourceToTarget = 0,

        /// <summary>
        /// Update directly on the object which triggered rule execution.
        /// </summary>
        OnSourceObject = 1
    }
}
