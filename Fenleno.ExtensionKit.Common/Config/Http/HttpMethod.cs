/*
 * Enumerates the HTTP verbs a request configuration can use.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http
{   
    public enum HttpMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        PATCH
    }
}
