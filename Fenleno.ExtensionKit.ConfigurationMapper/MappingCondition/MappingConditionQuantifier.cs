namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition
{
    /// <summary>
    /// Decides how a rule's conditions combine: All requires every condition to hold, Any requires
    /// at least one of them.
    /// </summary>
    public enum MappingConditionQuantifier
    {
        /// <summary>
        /// Mapping only if all matcher conditions satified.
        /// </summary>
        All,

        /// <summary>
        /// Mapping if any matcher condition satified.
        /// </summary>
        Any,
    }
}
