namespace Fenleno.ExtensionKit.Common.Numbering
{
    /// <summary> Represents the part of a number to be incremented as part of semantic versioning</summary>
    public enum SemanticNumberPart
    {
        /// <summary>
        /// The order follows semantic versioning from Major down to Patch.
        /// </summary>
        Major,
        Minor,
        Patch
    }
}
