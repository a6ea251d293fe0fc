namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    /// <summary>
    /// Represents a modes how property calculation should be applied.
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Mode where parent-children relationship is selected for property calculation.
        /// </summary>
        ParentChildren = 0,
        /// <summary>
        /// Mode where a single object is selected for property calculation.
        /// </summary>
        SingleObject = 1,
    }
}
