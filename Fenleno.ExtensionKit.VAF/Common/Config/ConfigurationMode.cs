/*
 * Names the two configuration modes, Simple and Advanced.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum ConfigurationMode
    {
        Simple,
        Advanced
    }
}
