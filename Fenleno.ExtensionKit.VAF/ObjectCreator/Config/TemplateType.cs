/*
 * Template source: a static object or one referenced on the source.
 */
namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
    public enum TemplateType
    {
        StaticObject,
        ReferenceOnSource
    }
}
