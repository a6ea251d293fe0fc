namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// How the default value is resolved on the input validation
    /// </summary>
    public enum DefaultValueMode
    {
        /// <summary>
        /// Null means no default is applied here, and the value is left to later resolution.
        /// </summary>
        Null = 0, // empty - either no default, or null object reference typically supplied to the next decision-maker node, and / or resolved on the validation process

        Specify = 1 // a true value to be used, if defined in this node (as it may not form a part of definitions, but can be set by e.g. value list of change state actions...)
    }
}
