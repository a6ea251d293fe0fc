namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// Specifies a property condition value type
    /// </summary>
    public enum PropertyConditionValueType
    {
        /// <summary>
        /// Simple value.
        /// </summary>
        SimpleValue = 0,

        /// <summary>
        /// Calculated value.
        /// </summary>
        CalculatedValue = 1
    }
}
