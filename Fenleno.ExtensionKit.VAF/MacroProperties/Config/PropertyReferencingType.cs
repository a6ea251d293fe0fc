/*
 * Macro property referencing styles: complex, simple or none.
 */
namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
{
    public enum PropertyReferencingType
    {
        Complex,
        Simple,
        None
    }
}
