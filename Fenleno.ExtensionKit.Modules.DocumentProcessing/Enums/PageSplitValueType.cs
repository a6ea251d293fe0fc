namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums
{
    /// <summary>
    /// Whether a page split point is a fixed number or an expression resolved on the object.
    /// Used by Config/RequiredProperties and the split helpers.
    /// </summary>
    public enum PageSplitValueType
    {
        Static,
        Dynamic
    }
}
