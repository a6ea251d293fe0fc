namespace Fenleno.ExtensionKit.Common.Config.Versioning
{
    /// <summary>
    /// Represents the type of action to perform in the versioning configuration.
    /// </summary>
    public enum VersioningActionType
    {
        /// <summary>
        /// Sets the version to the specified value.
        /// </summary>
        SetVersion,

        /// <summary>
        /// Increments the version by one.
        /// </summary>
        IncrementVersion,

        /// <summary>
        /// Decrements the version by one.
        /// </summary>
        DecrementVersion,

        /// <summary>
        /// Creates a snapshot of the object.
        /// </summary>
        ObjectSnapshot
    }

    /// <summary>
    /// Chooses between a fixed value and automatic numbering for the numbering value action.
    /// </summary>
    public enum NewNumberingValueType
    {
        /// <summary>
        /// The action will use the static value for the numbering value action.
        /// </summary>
        Static,

        /// <summary>
        /// The action will use the automatic numbering for the numbering value action.
        /// </summary>
        Numbered
    }
}
