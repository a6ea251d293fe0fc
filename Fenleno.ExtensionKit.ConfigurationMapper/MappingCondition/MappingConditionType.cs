namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition
{
    /// <summary>
    /// Chooses how a condition compares its target with the specified value: exact equality, or any
    /// difference from it.
    /// </summary>
    public enum MappingConditionType
    {
        /// <summary>
        /// Satisfy if target is exactly equals with specified value.
        /// </summary>
        Equals,

        /// <summary>
        /// Satisfy if target is not equals with specified value.
        /// </summary>
        NotEquals,
    }
}
