/*
 * Selects how a generated name combines with a file's existing title.
 */
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums
{
    public enum RenameApplicationMode
    {
        Overwrite,
        Prefix,
        Suffix
    }
}
