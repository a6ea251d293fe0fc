/*
 * Declares a two-member enum whose zero value, and so default, is Element.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Http
{
    public enum XmlPart
    {
        Element = 0, Attribute = 1
    }
}
