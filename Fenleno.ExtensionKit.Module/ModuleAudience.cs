namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// Audience a module is released to
    /// </summary>
    public enum ModuleAudience
    {
        /// <summary>
        /// Values fall as the release widens: Alpha 100, Beta 50, Regular 0, so a higher number is
        /// a narrower audience.
        /// </summary>
        Alpha = 100,
        Beta = 50,
        /// <summary>
        /// Zero, so an unset audience counts as Regular.
        /// </summary>
        Regular = 0,
        // Initial audience of the newer module base (Modules/BaseModule); below Regular.
        Unknown = -1,
    }
}
