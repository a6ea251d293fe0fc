/*
 * Decides whether a rule packs files into an archive or extracts one.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum ArchivingActionType
    {
        Compress,
        Decompress
    }
}
