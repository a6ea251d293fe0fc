/*
 * Text functions, matching the text members of the calculated-property Function enum.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum TextFunctions
    {
        Concatenate,
        ToLower,
        ToUpper,
        ToLowerInvariant,
        ToUpperInvariant
    }
}
