namespace Fenleno.ExtensionKit.Common.Config.Http.Variables
{
    /// <summary>
    /// Represents the configurable variable cardinality.
    /// </summary>
    public enum VariableCardinality
    {
        /// <summary>
        /// Array means the variable holds multiple values.
        /// </summary>
        Single = 0,
        Array = 1
    }
}
