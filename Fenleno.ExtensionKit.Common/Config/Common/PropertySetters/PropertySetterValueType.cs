namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    /// <summary>
    /// Represents the value type from PropertySetter.
    /// </summary>
    public enum PropertySetterValueType
    {
        /// <summary>
        /// Static value.
        /// </summary>
        Value = 0,

        /// <summary>
        /// Value from function.
        /// </summary>
        Function = 1
    }
}
