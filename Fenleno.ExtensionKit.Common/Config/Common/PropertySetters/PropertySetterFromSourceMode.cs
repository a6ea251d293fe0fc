namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    /// <summary>
    /// Represents mode for setting property from the source object.
    /// </summary>
    public enum PropertySetterFromSourceMode
    {
        /// <summary>
        /// Copy the value from source to target object.
        /// </summary>
        FromSource = 0,

        /// <summary>
        /// Specify a value and set it to target object.
        /// </summary>
        SetValue = 1
    }
}
