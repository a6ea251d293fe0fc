/*
 * Enumerations for how a new object is created and where its template comes from.
 */
namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    public enum CreateType
    {
        Manual,
        FromTemplate,
    }

    public enum TemplateType
    {
        Source,
        ReferenceOnSource,
        StaticObject,
        SearchResult
    }
}
