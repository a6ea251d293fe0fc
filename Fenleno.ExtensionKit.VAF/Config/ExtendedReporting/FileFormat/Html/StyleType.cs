/*
 * Styling for HTML exports: built-in default, custom, or none.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Html
{
    #region Enums
    public enum StyleType
    {
        Default = 0,
        Custom = 1,
        None = 2
    }
    #endregion Enums
}
