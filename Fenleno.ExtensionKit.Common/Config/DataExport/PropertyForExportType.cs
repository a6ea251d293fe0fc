namespace Fenleno.ExtensionKit.Common.Config.DataExport
{
    /// <summary>
    /// Represents configuration for property for exportv type.
    /// </summary>
    public enum PropertyForExportType
    {
        /// <summary>
        /// Status field.
        /// </summary>
        StatusField = 0,

        /// <summary>
        /// Property.
        /// </summary>
        Property = 1,

        /// <summary>
        /// Dynamic value.
        /// </summary>
        DynamicValue = 2
    }
}
