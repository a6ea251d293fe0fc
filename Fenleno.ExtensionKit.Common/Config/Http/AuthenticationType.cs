/*
 * Enumerates the authentication schemes an HTTP request configuration can select, from none to
 * OAuth2.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http
{
    public enum AuthenticationType
    {
        None = 0,
        Basic = 1,
        Digest = 2,
        NTLM = 3,
        Kerberos = 4,
        Negotiate = 5,
        ApiKey = 6,
        OAuth2 = 7
    }
}
