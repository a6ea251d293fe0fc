/*
 * Enumerates where OAuth client credentials go: the request body or a basic authentication header.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http.OAuth
{
    public enum CredentialsLocation
    {
        RequestBody = 0,
        BasicAuthHeader =1
    }
}
