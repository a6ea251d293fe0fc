/*
 * Enumerates the supported OAuth grant types: client credentials and password.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http.OAuth
{
    public enum GrantType
    {
        ClientCredentials = 0,
        Password = 1
    }
}
