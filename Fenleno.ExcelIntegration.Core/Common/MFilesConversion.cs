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
        // Names the Fenleno.ExcelIntegration.MFiles mappings use for the same choices.
        NameBasedAutomaticLookup = ValueListItemName,
        ItemName = ValueListItemName,
        FindBasedDisplayIDLookup = ValueListItemID,
        FindBasedIDLookup = ExternalValueListItemID,
        // Read only by CreateTypedValue, on the same branch as FindBasedDisplayIDLookup; its own value so
        // both case labels stay distinct.
        FindBasedDisplayIDAutomaticLookup = 4,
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
        // Names the Fenleno.ExcelIntegration.MFiles mappings and CreateTypedValue use for the same choices.
        NameBasedAutomaticLookup = ObjectName,
        ObjectDisplayName = ObjectName,
        FindBasedIDLookup = ObjectID,
        FindBasedIDLookup_ExternalID = ExternalObjectID,
        PropertyBasedGuidedLookup = ObjectProperty,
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
        // Names the Fenleno.ExcelIntegration.MFiles writers use for the same choices.
        MFilesPropertyTypeNone = None,
        MFilesPropertyTypeValue = SimpleValue,
        MFilesPropertyTypeValueListId = ValueListLookup,
        MFilesPropertyTypeObjectId = ObjectLookup,
        ValueList = ValueListLookup,
        ObjectType = ObjectLookup,
        // The two plain-value result types of Excel2MFilesWriter (typed by the property's data type);
        // None is written as a plain value too (Excel2MFilesHorizontalWriter).
        Text = SimpleValue,
        MultiSelect = None,
    }
}
