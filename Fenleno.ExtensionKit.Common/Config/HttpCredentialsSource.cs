/*
 * Chooses whether HTTP credentials come from a group or from an environment.
 */
namespace Fenleno.ExtensionKit.Common.Config
{
    public enum HttpCredentialsSource
    {
        FromGroup,
        FromEnvironment
    }
}
