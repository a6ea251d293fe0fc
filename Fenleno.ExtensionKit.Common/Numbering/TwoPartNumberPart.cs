namespace Fenleno.ExtensionKit.Common.Numbering
{
    /// <summary> Represents the part of a number to be incremented as part of two-part versioning</summary>
    public enum TwoPartNumberPart
    {
        /// <summary>
        /// Matches the first two members of SemanticNumberPart.
        /// </summary>
        Major,
        Minor
    }
}
