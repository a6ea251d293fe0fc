namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents possible parameter types.
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// Property value.
        /// </summary>
        Property = 0,

        /// <summary>
        /// Constant value.
        /// </summary>
        Constant = 1
    }
}
