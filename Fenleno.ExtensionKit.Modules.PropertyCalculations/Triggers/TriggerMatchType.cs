namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    /// <summary>
    /// Enumerates the options for using a trigger against the objects
    /// Parent matches against the Source Object Parent.
    /// Child matches against the Source Object Children.
    /// Single matches against only the Trigger Source object
    /// </summary>
    public enum TriggerMatchType
    {
        /// <summary>
        /// Zero is the default for an unset value, so an unconfigured trigger reads as None.
        /// </summary>
        None = 0,
        Parent = 1,
        Child = 2,
        /// <summary>
        /// Numeric values may be stored in configuration; keep existing numbers unchanged.
        /// </summary>
        Single = 3
    }
}
