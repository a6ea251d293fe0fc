namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    /// <summary>
    /// Represents additional date types supported - could be extended at a later stage, placed in common namespace
    /// for view to use
    /// </summary>
    public enum DateType
    {
        /// <summary>
        /// Static value - will execute the it rule specified here.
        /// </summary>
        Static = 0,

        /// <summary>
        /// Get value from the vault (MF Property)
        /// where property value is known to be:
        /// - Text
        /// - DateTime
        /// </summary>
        FromVault = 1,

    }
}
