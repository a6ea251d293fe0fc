/*
 * Enumerates result kinds: none, a simple value, or an object or value-list item by ID or name.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Integrations
{
    public enum ResultType
    {
        None = 0,
        SimpleValue,
        ObjectID,
        ObjectName,
        ValueListItemID,
        ValueListItemName
    }
}
