/*
 * Whether content is copied by named range or by whole sheet.
 */
namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent
{
    public enum CopyActionType
    {
        Range,
        Sheet
    }
}
