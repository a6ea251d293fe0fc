/*
 * Turns an ArchivingRule into a concrete IArchivingAction. The rule's Type chooses between the
 * compress and decompress config. That config's Format chooses the Zip, 7z, Tar or Rar class, and
 * its password settings go to the constructor. Rar can only be chosen for decompression, and Tar
 * is built with no password at all. An unknown format or action type throws a configuration
 * exception, so callers never get a null action back.
 */
using System;
using Fenleno.ExtensionKit.Modules.Archiving.Config;
using Fenleno.ExtensionKit.Modules.Archiving.Exceptions;

namespace Fenleno.ExtensionKit.Modules.Archiving.Actions.Base
{
    public static class ArchivingActionFactory
    {
        public static IArchivingAction GetArchivingAction(ArchivingRule rule)
        {
            switch (rule.Type)
            {
                case Enums.ArchivingActionType.Compress:
                    // The stored password is read only when protection is switched on, so an
                    // unprotected rule passes null even if a password is filled in.
                    bool passwordProtect = rule.CompressActionConfig.PasswordProtectArchive;
                    string password = passwordProtect ?
                                        rule.CompressActionConfig.Password :
                                        null;

                    switch (rule.CompressActionConfig.Format)
                    {
                        case Enums.CompressFormat.Zip:
                            // Only Zip takes an encryption type; the 7z and Rar actions get just
                            // the flag and password.
                            return new ZipArchivingAction(passwordProtect, password, rule.CompressActionConfig.EncryptionType);
                        case Enums.CompressFormat.SevenZip:
                            return new SevenZipArchivingAction(passwordProtect, password);
                        case Enums.CompressFormat.Tar:
                            return new TarArchivingAction();
                        default:
                            throw new InvalidArchiveFormatException(rule.CompressActionConfig.Format, rule.Type);
                    }
                case Enums.ArchivingActionType.Decompress:
                    // These variables were declared in the Compress section. C# switch sections
                    // share one scope, so here they are only reassigned, not redeclared.
                    passwordProtect = rule.DecompressActionConfig.PasswordProtectArchive;
                    password = passwordProtect ?
                                        rule.DecompressActionConfig.Password :
                                        null;
                    switch (rule.DecompressActionConfig.Format)
                    {
                        case Enums.DecompressFormat.Zip:
                            return new ZipArchivingAction(passwordProtect, password, rule.DecompressActionConfig.EncryptionType);
                        case Enums.DecompressFormat.SevenZip:
                            return new SevenZipArchivingAction(passwordProtect, password);
                        case Enums.DecompressFormat.Tar:
                            return new TarArchivingAction();
                        // Rar appears only in this decompress branch, because the Rar action
                        // throws on CompressFiles.
                        case Enums.DecompressFormat.Rar:
                            return new RarArchivingAction(passwordProtect, password);
                        default:
                            throw new InvalidArchiveFormatException(rule.DecompressActionConfig.Format, rule.Type);
                    }
                default:
                    // This is reached when Type holds a value outside the two enum members, for
                    // example an integer cast into the enum.
                    throw new InvalidArchiveConfigurationException(string.Format("Invalid value for Archiving Action type {0}", rule.Type));
            }
        }
    }
}
