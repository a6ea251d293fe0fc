namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents the possible date parameter type.
    /// </summary>
    public enum DateParameterType
    {
        /// <summary>
        /// Property.
        /// </summary>
        Property = 0,

        /// <summary>
        /// Constant.
        /// </summary>
        Constant = 1,

        /// <summary>
        /// Today date.
        /// </summary>
        Today = 2,

        /// <summary>
        /// Now date.
        /// </summary>
        Now = 3
    }
}
