namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents the possible text functions.
    /// </summary>
    public enum TextFunctions
    {
        /// <summary>
        /// Concatenate two strings.
        /// </summary>
        Concatenate = 0,

        /// <summary>
        /// Converts a string to lowercase using casing rules of the current culture.
        /// </summary>
        ToLower = 1,

        /// <summary>
        /// Converts a string to uppercase using casing rules of the current culture.
        /// </summary>
        ToUpper = 2,

        /// <summary>
        /// Converts a string to lowercase using casing rules of the invariant culture.
        /// </summary>
        ToLowerInvariant = 3,

        /// <summary>
        /// Converts a string to uppercase using casing rules of the invariant culture.
        /// </summary>
        ToUpperInvariant = 4
    }
}
