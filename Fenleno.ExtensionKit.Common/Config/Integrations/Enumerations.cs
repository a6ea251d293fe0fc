namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// Represents the parameter mode for MFiles integrations.
    /// </summary>
    public enum ParameterMode
    {
        /// <summary>
        /// Enum members have no explicit values, so their order fixes the stored integers; insert
        /// new members only at the end.
        /// </summary>
        Static,
        Dynamic
    }

    /// <summary>
    /// Represents the object lookup result types for MFiles integrations.
    /// </summary>
    public enum ObjectLookupResultType
    {
        /// <summary>
        /// ObjectLookupResultTypeExt repeats these members in the same order, so both enums share
        /// the same integers for them.
        /// </summary>
        ObjectName,
        ObjectID,
        ExternalObjectID
    }

    /// <summary>
    /// Represents the extended object lookup result types for MFiles integrations.
    /// </summary>
    public enum ObjectLookupResultTypeExt
    {
        ObjectName,
        ObjectID,
        ExternalObjectID,
        /// <summary>
        /// Appended last so the first three values still match ObjectLookupResultType.
        /// </summary>
        ObjectProperty
    }

    /// <summary>
    /// Represents the value list lookup result types for MFiles integrations.
    /// </summary>
    public enum ValueListLookupResultType
    {
        ValueListItemName,
        ValueListItemID,
        ValueListItemGUID,
        ExternalValueListItemID
    }

    /// <summary>
    /// Represents the result types for MFiles integrations.
    /// </summary>
    public enum MFilesResultType
    {
        /// <summary>
        /// None is the default value, zero, for an unset result type.
        /// </summary>
        None,
        SimpleValue,
        ObjectID,
        ExternalObjectID,
        ObjectName,
        ValueListItemID,
        ExternalValueListItemID,
        ValueListItemName
    }
}
