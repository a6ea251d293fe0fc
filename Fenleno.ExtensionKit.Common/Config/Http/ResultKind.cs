namespace Fenleno.ExtensionKit.Common.Config.Http
{
    // Subset of common property value classes, which is the only accepted here semantic
    public enum ResultKind
    {
        /// <summary>
        /// Deliberately coarse categories for response values.
        /// </summary>
        Text = 0,
        Number = 1,
        Date = 2,
        Other = 3
    }
}
