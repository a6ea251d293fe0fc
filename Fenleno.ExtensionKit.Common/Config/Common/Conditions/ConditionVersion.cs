namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// PreviousVersion evaluates the condition against the object's prior version.
    /// </summary>
    public enum ConditionVersion
    {
        /// <summary>
        /// Use current version of the object.
        /// </summary>
        CurrentVersion = 0,

        /// <summary>
        /// Use previous version of the object.
        /// </summary>
        PreviousVersion = 1
    }
}
