namespace Fenleno.ExtensionKit.Common.Config.Common.Numbering
{
    /// <summary>
    /// Represents how numbering values are grouped.
    /// </summary>
    public enum GroupingType
    {
        /// <summary>
        /// Group by property.
        /// </summary>
        Property = 0,

        /// <summary>
        /// Group by property condition.
        /// </summary>
        PropertyCondition = 1,

        /// <summary>
        /// Group by status field.
        /// </summary>
        StatusField = 2,

        /// <summary>
        /// Group by status field condition.
        /// </summary>
        StatusFieldCondition = 3
    }

    /// <summary>
    /// Represents where numbering starts from.
    /// </summary>
    public enum StartNumberingFrom
    {
        /// <summary>
        /// Start from the configured default value.
        /// </summary>
        DefaultValue = 0,

        /// <summary>
        /// Start from the maximum value found in the vault.
        /// </summary>
        Vault = 1
    }
}
