namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents the possible regex functions.
    /// </summary>
    public enum RegexFunctions
    {
        /// <summary>
        /// Extract a value using a regular expression.
        /// </summary>
        Extract = 0
    }
}
