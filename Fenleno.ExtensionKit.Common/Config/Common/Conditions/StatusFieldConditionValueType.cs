namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// Specifies a status field condition value type.
    /// </summary>
    public enum StatusFieldConditionValueType
    {
        /// <summary>
        /// Static value, specified in configuration.
        /// </summary>
        Static = 0,

        /// <summary>
        /// Value should be taken from source object or search (depending on configuration).
        /// </summary>
        FromSource = 1,

        /// <summary>
        /// Value should be taken from dynamic value.
        /// </summary>
        Dynamic = 2
    }
}
