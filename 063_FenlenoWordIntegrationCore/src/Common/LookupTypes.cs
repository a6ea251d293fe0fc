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
    /// (Id/Name/Description are the names the ExtensionKit converter maps to; ItemID/ItemName/ExternalItemID the
    /// ones the M-Files writer switches on.)
    /// </summary>
    public enum ValueListLookupResultType
    {
        Id,
        Name,
        Title,
        Description,
        ItemID,
        ItemName,
        ExternalItemID,
        SingleValue
    }

    /// <summary>
    /// What a Word value is matched against when looking up an object.
    /// (Id/Date/Number are the names the ExtensionKit converter maps to; ID/ExternalID/ByProperty the ones the
    /// M-Files writer switches on.)
    /// </summary>
    public enum ObjectLookupResultTypeExt
    {
        Id,
        Title,
        Date,
        Number,
        ID,
        ExternalID,
        ByProperty,
        SingleValue
    }
}
