/*
 * Enumerates whether an XML parameter maps to an element or an attribute.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters
{
    public enum XmlPart
    {
        Element = 0,
        Attribute = 1,
    }
}
