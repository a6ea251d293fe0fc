/*
 * Where results are placed. NewObject is the only member that VaultSourceType lacks.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum VaultDestinationType
    {
        TriggerSource = 0,
        TriggerSourceReference,
        Search,
        VaultSearch,
        NewObject
    }
}
