/*
 * Whether a report exported to the vault replaces an existing file or is added as another file.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Destination.Vault
{
    public enum FileExportType
    {
        ReplaceExistingFile = 0,
        AddAsAdditionalFile = 1
    }
}
