namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// Represents how to monitor status field change.
    /// </summary>
    public enum MonitorType
    {
        /// <summary>
        /// Always trigger if the status field was changed.
        /// </summary>
        AnyChange = 0,

        /// <summary>
        /// Trigger conditionally.
        /// </summary>
        WithCondition = 1,
    }
}
