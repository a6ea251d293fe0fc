/*
 * Where input objects come from. It has the same members as VaultDestinationType, minus NewObject.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum VaultSourceType
    {
        TriggerSource = 0,
        TriggerSourceReference,
        Search,
        VaultSearch
    }
}
