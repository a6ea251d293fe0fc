/*
 * ZIP cipher choice. Any unlisted value falls back to Traditional in ZipArchivingAction.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum ZipEncryptionType
    {
        Traditional = 0,
        AES128,
        AES192,
        AES256
    }
}
