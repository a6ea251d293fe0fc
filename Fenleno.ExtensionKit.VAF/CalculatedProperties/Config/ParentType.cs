/*
 * Whether the parent is the trigger object or found by vault search.
 */
namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
    public enum ParentType
    {
        TriggerObject,
        VaultSearch
    }
}
