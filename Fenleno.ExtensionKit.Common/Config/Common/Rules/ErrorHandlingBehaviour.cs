namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    /// <summary>
    /// Enum represents the error handling behavior.
    /// </summary>
    public enum ErrorHandlingBehaviour
    {
        /// <summary>
        /// Stop the execution on error.
        /// </summary>
        Stop = 0,

        /// <summary>
        /// Continue e execution on error.
        /// </summary>
        Continue = 1,

        /// <summary>
        /// Log the error to the application error log; a failed lookup may then be created by name.
        /// </summary>
        ApplicationErrorLogger = 2

    }
}
