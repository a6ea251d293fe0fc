/*
 * Options for locating a resource: by path, source object, or search.
 */
namespace Fenleno.ExtensionKit.Common.Image
{
    public enum ResourceSource
    {
        FromPath,
        FromSourceObject,
        FromSearch
    }
}
