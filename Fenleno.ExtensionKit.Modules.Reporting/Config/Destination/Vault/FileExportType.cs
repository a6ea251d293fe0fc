/*
 * Whether a vault export replaces the existing file or adds another.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Vault
{
    public enum FileExportType
    {
        ReplaceExistingFile,
        AddAsAdditionalFile
    }
}
