/*
 * Selects the numbering scheme: simple, two-part, semantic, or custom.
 */
namespace Fenleno.ExtensionKit.Common.Numbering
{
    public enum NumberingType
    {
        Simple,
        TwoPart,
        Semantic,
        Custom
    }
}
