namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents groups of functions.
    /// </summary>
    public enum FunctionsGroup
    {
        /// <summary>Text functions.</summary>
        Text = 0,
        /// <summary>Date functions.</summary>
        Date = 1,
        /// <summary>Numeric functions.</summary>
        Numeric = 2,
        /// <summary>Regex functions.</summary>
        Regex = 3,
    }
}
