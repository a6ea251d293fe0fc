/*
 * Copies an archiving action's source files into a local folder given by the caller.
 * DownloadSourceFiles branches on the source location. For Vault, it resolves source objects
 * through GetSourceObjects and downloads each object's files that match the configured filename
 * wildcards. For Sftp, it reads every matching remote file and writes it into the folder, which
 * must already exist for File.WriteAllBytes to succeed.
 */
using MFiles.VAF.Common;
using MFilesAPI.Extensions;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.Archiving.Config;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;

namespace Fenleno.ExtensionKit.Modules.Archiving.Helpers
{
    public static class FileDownloadHelpers
    {
        /// <summary>
        /// Location types without a case fall through with nothing downloaded, and a Vault source
        /// whose VaultSource is null is skipped.
        /// </summary>
        public static void DownloadSourceFiles(ObjVerEx triggerObjVerEx, ObjVerEx vaultSearchObjVerEx, ArchiveActionSource actionSource, DirectoryInfo downloadLocation)
        {
            switch (actionSource.Type)
            {
                case FileLocationType.Vault:
                    ArchiveActionVaultSource vaultSource = actionSource.VaultSource;

                    if (vaultSource != null)
                    {
                        var sourceObjVerEx = GetSourceObjects(triggerObjVerEx, vaultSearchObjVerEx, actionSource.VaultSource);

                        DownloadVaultSourceFiles(sourceObjVerEx, vaultSource, downloadLocation);
                    }
                    break;
                case FileLocationType.Sftp:
                    var connection = new FileSystemConnection(actionSource.SftpSource);
                    // Path and Filename pass through ToRawText before the matching remote files
                    // are listed.
                    var fileNames = connection.GetDirectoryFiles(actionSource.SftpSource.Path.ToRawText(), actionSource.SftpSource.Filename.ToRawText());
                    foreach (var fileName in fileNames)
                    {
                        var fileContents = connection.ReadAllBytes(fileName);
                        // Each file is saved under the name GetFileName returns. Two remote files
                        // that map to the same name leave only the last one, since
                        // File.WriteAllBytes replaces an existing file.
                        File.WriteAllBytes(Path.Combine(downloadLocation.FullName, connection.GetFileName(fileName)), fileContents);
                    }
                    break;
            }
        }

        /// <summary>
        /// Downloads one object's files. Wildcards are derived from the config for this object, the
        /// matching files are collected, and each file is saved in the download folder under its
        /// file-system name. The parameter order differs from the overload below.
        /// </summary>
        public static void DownloadVaultSourceFiles(ObjVerEx sourceObjVerEx, DirectoryInfo downloadLocation, ArchiveActionVaultSource vaultSourceConfig)
        {
            var wildcards = vaultSourceConfig.GetFilenameWildcards(sourceObjVerEx);
            var filesToDownload = GetObjectFiles(sourceObjVerEx, wildcards);
            foreach (var file in filesToDownload)
            {
                string targetFile = Path.Combine(downloadLocation.FullName, file.GetNameForFileSystem());
                file.Download(sourceObjVerEx?.Vault, new FileInfo(targetFile));
            }
        }

        /// <summary>
        /// Applies the single-object overload to each source object in turn.
        /// </summary>
        public static void DownloadVaultSourceFiles(IEnumerable<ObjVerEx> sourceObjVerExs, ArchiveActionVaultSource vaultSourceConfig, DirectoryInfo downloadLocation)
        {
            foreach (var sourceObjVerEx in sourceObjVerExs)
            {
                DownloadVaultSourceFiles(sourceObjVerEx, downloadLocation, vaultSourceConfig);
            }
        }

        /// <summary>
        /// Concatenates the matches for each wildcard without removing duplicates, so a file
        /// matched by two wildcards is listed twice.
        /// </summary>
        private static IEnumerable<MFilesAPI.ObjectFile> GetObjectFiles(ObjVerEx sourceObjEx, IEnumerable<string> wildcards)
        {
            var result = new List<MFilesAPI.ObjectFile>();
            foreach (var wildcard in wildcards)
            {
                result.AddRange(sourceObjEx.GetFilesFromObject(wildcard));
            }

            return result;
        }

        /// <summary>
        /// Gets a list of source objects based on the provided trigger source and vault source configurations.
        /// </summary>
        /// <param name="triggerObj">The object that triggered the action.</param>
        /// <param name="vaultSearch">The vault search criteria.</param>
        /// <param name="vaultSourceConfig">The vault source configuration.</param>
        public static IEnumerable<ObjVerEx> GetSourceObjects(ObjVerEx triggerObj, ObjVerEx vaultSearch, VaultSource vaultSourceConfig)
        {
            List<ObjVerEx> sourceObjects = new List<ObjVerEx>();
            // TriggerSourceReference expands the reference alias from the trigger object, and
            // Search returns null when no search is configured. TriggerSource and VaultSearch wrap
            // the single given object, which may itself be null.
            switch (vaultSourceConfig.Type)
            {
                case VaultSourceType.TriggerSourceReference:
                    return triggerObj.ExpandReferenceTree(vaultSourceConfig.Reference.Alias);
                case VaultSourceType.Search:
                    if (vaultSourceConfig.Search is null)
                    {
                        return null;
                    }

                    return TargetSearch.GetTargets(vaultSourceConfig.Search, triggerObj);
                case VaultSourceType.TriggerSource:
                    return new ObjVerEx[] { triggerObj };
                case VaultSourceType.VaultSearch:
                    return new ObjVerEx[] { vaultSearch };
            }

            // Types without a case get an empty list.
            return sourceObjects;
        }
    }
}
