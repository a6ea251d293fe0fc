/*
 * Enumerates the body formats an HTTP request can be sent with.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http
{
    public enum BodyType
    {
        None,
        FormUrlEncoded,
        Json,
        Xml,
        Raw,
        Binary
    }
}
