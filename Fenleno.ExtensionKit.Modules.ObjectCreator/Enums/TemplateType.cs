/*
 * Defines four template kinds, numbered from zero in declared order.
 */
namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Enums
{
    public enum TemplateType
    {
        Source,
        ReferenceOnSource, 
        StaticObject,
        SearchResult
    }
}
