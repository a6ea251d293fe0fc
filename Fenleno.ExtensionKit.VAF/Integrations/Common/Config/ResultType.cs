/*
 * Kind of result an integration yields: plain value, or an object or value-list item ID or name.
 */
namespace Fenleno.ExtensionKit.VAF.Integrations.Common.Config
{
    public enum ResultType
    {
        None,
        SimpleValue,
        ObjectID,
        ObjectName,
        ValueListItemID,
        ValueListItemName
    }
}
