namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    /// <summary>
    /// Represents the create mode of the target object.
    /// </summary>
    public enum CreateType
    {
        /// <summary>
        /// Manual create.
        /// </summary>
        Manual = 0,
        /// <summary>
        /// From template create.
        /// </summary>
        FromTemplate = 1
    }
}
