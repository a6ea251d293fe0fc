/*
 * Which file action runs: copy content or set cells.
 */
namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
    public enum FileActionType
    {
        CopyContent,
        Cell,
    }
}
