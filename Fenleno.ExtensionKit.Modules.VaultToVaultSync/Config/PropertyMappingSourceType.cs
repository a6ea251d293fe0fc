/*
 * Lists the kinds of source a property mapping can use, with fixed numeric values.
 */
namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    public enum PropertyMappingSourceType
    {
        Property=0, Constant=1, Expression=2
    }
}
