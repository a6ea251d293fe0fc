namespace Fenleno.ExcelIntegration.Core.Common
{
    /// <summary>
    /// Selects which identifier of a value list item a lookup returns.
    /// </summary>
    public enum ValueListLookupResultType
    {
        /// <summary>
        /// Value list item name
        /// </summary>
        ValueListItemName,
        /// <summary>
        /// ValueListItem ID
        /// </summary>
        ValueListItemID,
        /// <summary>
        /// Value list item GUID
        /// </summary>
        ValueListItemGUID,
        /// <summary>
        /// External value list item ID
        /// </summary>
        ExternalValueListItemID,
    }

    /// <summary>
    /// Selects which identifier or property of an object a lookup returns.
    /// </summary>
    public enum ObjectLookupResultTypeExt
    {
        /// <summary>
        /// Object name
        /// </summary>
        ObjectName,
        /// <summary>
        /// Object ID
        /// </summary>
        ObjectID,
        /// <summary>
        /// External object ID
        /// </summary>
        ExternalObjectID,
        /// <summary>
        /// Object property
        /// </summary>
        ObjectProperty,
    }

    /// <summary>
    /// How a property value is resolved; None is the default zero value.
    /// </summary>
    public enum MFilesPropertyType
    {
        None,
        SimpleValue,
        ValueListLookup,
        ObjectLookup,
    }
}
