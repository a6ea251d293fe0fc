namespace Fenleno.WordIntegration.Core.Common
{
    /// <summary>
    /// How a Word value is turned into a property value. Members are the ones the Word readers and writers use.
    /// </summary>
    public enum WordValueType
    {
        Text,
        Numbers,
        Currency,
        ObjectLookup,
        ValueListLookup
    }

    /// <summary>
    /// What a Word value is matched against when looking up a value list item.
    /// (the members the M-Files writer switches on, and the names Fenleno.ExtensionKit.Modules.WordIntegration uses for two of them)
    /// </summary>
    public enum ValueListLookupResultType
    {
        Title,
        ItemID,
        ItemName,
        ExternalItemID,
        SingleValue,
        // Names Fenleno.ExtensionKit.Modules.WordIntegration uses: Id (its converter's default) is the item ID; ValueAlias (its one-value table path) the single value.
        Id = ItemID,
        ValueAlias = SingleValue
    }

    /// <summary>
    /// What a Word value is matched against when looking up an object.
    /// (the members the M-Files writer switches on, and the names Fenleno.ExtensionKit.Modules.WordIntegration uses for two of them)
    /// </summary>
    public enum ObjectLookupResultTypeExt
    {
        Title,
        ID,
        ExternalID,
        ByProperty,
        SingleValue,
        // Names Fenleno.ExtensionKit.Modules.WordIntegration uses: Id (its converter's default) is the object ID; MFilesObject (its one-value table path) the single value.
        Id = ID,
        MFilesObject = SingleValue
    }
}
