/*
 * There are no explicit numbers, so by declaration order Complex is 0, Simple is 1 and None is 2.
 */
namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    public enum PropertyReferencingType
    {
        Complex,
        Simple,
        None
    }
}
