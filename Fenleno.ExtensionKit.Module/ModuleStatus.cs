namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// Status of a module
    /// </summary>
    public enum ModuleStatus
    {
        /// <summary>
        /// Zero, so a status left unset reads as Unavailable rather than Enabled or Disabled.
        /// </summary>
        Unavailable = 0,
        Enabled = 1,
        Disabled = 2,
    }
}
