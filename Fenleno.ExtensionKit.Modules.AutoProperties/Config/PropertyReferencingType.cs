/*
 * Enumerates three ways of referencing properties; Complex, declared first with value 0, is the
 * default.
 */
namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    public enum PropertyReferencingType
    {
        Complex,
        Simple,
        None
    }
}
