/*
 * HTTP request body kinds: none, form URL-encoded, JSON or raw.
 */
namespace Fenleno.ExtensionKit.VAF.Integrations.Http.Config
{
    public enum BodyType
    {
        None,
        FormUrlEncoded,
        Json,
        Raw
    }
}
