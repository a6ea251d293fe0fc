namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums
{
    /// <summary>
    /// Whether a page split point is a fixed number or an expression resolved on the object.
    /// Stands nowhere else in this first commit; written from its callers (Config/RequiredProperties, split helpers).
    /// </summary>
    public enum PageSplitValueType
    {
        Static,
        Dynamic
    }
}
