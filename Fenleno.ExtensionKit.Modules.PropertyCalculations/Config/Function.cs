/*
 * Lists the calculation functions by name, with explicit integer values 0 through 15, so each
 * stored number stays bound to the same member.
 */
namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    /// <summary>
    /// Represents the available calculation functions.
    /// </summary>
    public enum Function
    {
        Sum = 0,
        Subtract = 1,
        Multiply = 2,
        Divide = 3,
        Average = 4,
        Percent = 5,
        Count = 6,
        Min = 7,
        Max = 8,
        First = 9,
        Last = 10,
        Concatenate = 11,
        ToLower = 12,
        ToUpper = 13,
        ToLowerInvariant = 14,
        ToUpperInvariant = 15,
    }
}
