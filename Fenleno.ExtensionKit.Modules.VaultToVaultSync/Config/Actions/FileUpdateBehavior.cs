namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions
{
    /// <summary>
    /// File update behavior.
    /// </summary>
    public enum FileUpdateBehavior
    {
        /// <summary>
        /// Leaves the target file unchanged.
        /// </summary>
        DoNotUpdate,
        Append,
        Replace
    }
}
