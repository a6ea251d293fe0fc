/*
 * Functions a calculated property can apply: arithmetic aggregates, counting, extremes, first or
 * last value, and text case or concatenation.
 */
namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
    public enum Function
    {
        Sum,
        Multiply,
        Average,
        Count,
        Min,
        Max,
        First,
        Last,
        Concatenate,
        ToLower,
        ToUpper,
        ToLowerInvariant,
        ToUpperInvariant
    }
}
