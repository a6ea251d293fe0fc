/*
 * Three style options: Default, Custom or None.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Html
{
    public enum StyleType
    {
        Default,
        Custom,
        None
    }
}
