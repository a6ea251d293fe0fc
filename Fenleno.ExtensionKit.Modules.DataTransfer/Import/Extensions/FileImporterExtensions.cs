/*
 * Extension methods that build and store the M-Files object for an imported file. They pick a
 * title from the file or a fallback identifier, wrap downloaded files into a
 * SourceObjectFilesClass and append configured static properties to a property builder. The
 * builder is shared state: its title and properties must be filled in before CreateNewObject or
 * UpdateDuplicate consume builder.Values. UpdateDuplicate chooses between skipping, updating and
 * importing anyway, based on the duplicate settings for the object type. CreateShortcut separately
 * writes a shortcut file that points at the object's URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Shortcuts;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Extensions
{
    public static class FileImporterExtensions
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The title is the file name without its extension, but only when the connection reports
        /// that the file exists. For example, an existing "in/report.pdf" gives "report". A null
        /// connection, a missing file or a whitespace-only name falls back to fileIdentifier. A
        /// null builder leaves only the trace log.
        /// </summary>
        public static void SetImportedFileTitle(this MFPropertyValuesBuilder builder, int @class, FileSystemConnection connection, string filePath, string fileIdentifier)
        {
            string fileTitle = connection?.FileExists(filePath) == true
                ? connection.GetFileNameWithoutExtension(filePath) : string.Empty;
            if (string.IsNullOrWhiteSpace(fileTitle))
            {
                fileTitle = fileIdentifier;
            }

            Log.Trace("Using {ImportItemTitle} as title of imported item.", fileTitle);

            builder?.SetTitle(fileTitle, @class);
        }

        /// <summary>
        /// Each file is added at index -1, so input order is kept. Null input gives an empty
        /// collection, not null.
        /// </summary>
        public static SourceObjectFilesClass ToSourceFiles(this IEnumerable<SourceObjectFileClassExt> files)
        {
            var sfs = new SourceObjectFilesClass();
            foreach (var file in files ?? new List<SourceObjectFileClassExt>())
            {
                sfs.Add(-1, file);
            }

            return sfs;
        }

        /// <summary>
        /// Null setters are skipped. Each value is appended with Add(-1, ...) rather than set by
        /// property.
        /// </summary>
        public static void SetStaticFileProperties(this MFPropertyValuesBuilder builder, IEnumerable<StaticPropertySetter> staticProperties, ErrorHandlingBehaviour? errorHandlingBehaviour, Vault vault)
        {
            foreach (var property in staticProperties ?? new List<StaticPropertySetter>())
            {
                if (property == null)
                {
                    continue;
                }

                try
                {
                    var propVal = property.CreatePropertyValue(vault);
                    Log.Trace("Set property {Property} to {PropertyValue}", property.Property, propVal?.TypedValue?.DisplayValue);

                    builder?.Values?.Add(-1, propVal);
                }
                catch (Exception ex)
                {
                    // Stop wraps the first failure in ImportException and abandons the remaining
                    // setters. Any other value, including null, logs a warning and carries on with
                    // the next setter.
                    if (errorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        throw new ImportException($"Error setting property {property?.Property}. Stopping rule execution because property error handling behaviour set to Stop.", ex);
                    }

                    Log.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.",
                        property?.Property);
                }
            }
        }

        /// <summary>
        /// Both vault.ObjectOperations and builder.Values are required. A null type passes -1 as
        /// the object type ID.
        /// </summary>
        public static ObjVerEx CreateNewObject(this Vault vault, MFIdentifier type, MFPropertyValuesBuilder builder, MFilesAPI.SourceObjectFilesClass sfs, bool sfd)
        {
            if (vault?.ObjectOperations == null)
            {
                throw new ImportException("New object cannot be created. Invalid vault reference.");
            }

            if (builder?.Values == null)
            {
                throw new ImportException("New object cannot be created. Property values not set.");
            }

            int objId = vault.ObjectOperations.CreateNewObjectExQuick(type?.ID ?? -1, builder.Values, sfs, sfd);
            // The result is built at version 1 for the new ID, without reading the version back
            // from the server.
            return new ObjVerEx(vault, type, objId, 1);
        }

        public static ObjVerEx UpdateDuplicate(this Vault vault, MFIdentifier type, DuplicateDetectionSettings duplicateDetectionSettings, string path, ObjVerEx duplicate, MFPropertyValuesBuilder builder, MFilesAPI.SourceObjectFilesClass sfs, bool sfd, FileUpdateBehavior fileUpdateBehavior)
        {
            if (duplicate?.ObjVer == null)
            {
                throw new ImportException("Duplicate object cannot be updated since it does not exist.");
            }

            // The behavior is looked up by object type ID. A null type, null settings or no entry
            // for the ID gives null, which matches no case below and ends in the final throw.
            var duplicateDetectionSetting = (type != null && duplicateDetectionSettings != null && duplicateDetectionSettings.Settings?.ContainsKey(type.ID) == true) ? duplicateDetectionSettings.Settings[type.ID] : null;
            switch (duplicateDetectionSetting?.Behavior)
            {
                // skip
                case DuplicateBehavior.Skip:
                    Log.Debug("Skipping import for file {ImportFile}, because it is a duplicate of object {DuplicateOriginalObject}.",
                         path, duplicate.ObjVer.TryGetObjVerString());
                    // Skip returns the existing object untouched and ignores the builder and
                    // files.
                    return duplicate;
                // update current version or add a new version
                case DuplicateBehavior.Update:
                    Log.Debug("Updating object {DuplicateOriginalObject} from {ImportFile}.",
                        duplicate.ObjVer.TryGetObjVerString(), path);
                    // Update works on the duplicate's own type and ID, and fileUpdateBehavior
                    // decides how files are applied; sfd is not used here.
                    return ObjectHelpers.UpdateObject(vault, duplicate.Type, duplicate.ID, builder, sfs, fileUpdateBehavior);
                // import, although it's a duplicate
                case DuplicateBehavior.Import:
                    Log.Debug("Importing object {ImportFile}, although it is a duplicate of object {DuplicateOriginalObject}.",
                        path, duplicate.ObjVer.TryGetObjVerString());
                    return vault.CreateNewObject(type, builder, sfs, sfd);
            }
            
            // Reached for a null setting or for any behavior not handled above.
            throw new ImportException($"Unrecognized duplicate object behavior {duplicateDetectionSetting?.Behavior}");
        }

        /// <summary>
        /// Every failure, including the argument checks, is rethrown as ImportException wrapping
        /// the cause, so callers catch one exception type. The URL is built before shortcutType is
        /// checked, so a missing platform or action is reported first.
        /// </summary>
        public static string CreateShortcut(this FileSystemConnection connection, string folder, string fileName, ObjVerEx obj, ShortcutType? shortcutType, UrlTargetPlatform? targetPlatform, MFilesURLType? action)
        {
            try
            {
                if (fileName == null)
                {
                    throw new ArgumentNullException(nameof(fileName), "Filename is not set.");
                }

                if (obj == null)
                {
                    throw new ArgumentNullException(nameof(obj), "Object not set.");
                }

                string url = GetObjectUrl(obj, targetPlatform, action);

                if (shortcutType == null)
                {
                    throw new ImportException("Shortcut not configured.");
                }

                var shortcut = ShortcutFactory.GetShortcut(obj, shortcutType.Value);
                if (shortcut == null)
                {
                    throw new ImportException("Invalid shortcut configured.");
                }

                // The shortcut name is fileName with its extension derived from the lower-cased
                // shortcut type name.
                string shortcutTitle = FileHelpers.ChangeExtension(fileName, shortcutType.ToString().ToLower());
                if (string.IsNullOrWhiteSpace(shortcutTitle))
                {
                    throw new ImportException("Shortcut cannot be created. Title empty.");
                }

                Log.Trace("Shortcut {ShortcutTitle} will be created.", shortcutTitle);

                if (string.IsNullOrWhiteSpace(folder))
                {
                    throw new ImportException("Shortcut cannot be created. Folder not set.");
                }

                string fullFilePath = Path.Combine(folder, shortcutTitle);

                string content = shortcut.CreateShortcut(url);
                // The file is written with DuplicateBehavior.Update, so that mode decides what
                // happens to an existing shortcut of the same name. With a null connection nothing
                // is written, but the path is still returned.
                connection?.CreateFile(fullFilePath, content, DuplicateBehavior.Update);

                return fullFilePath;
            }
            catch (Exception ex)
            {
                throw new ImportException("Error creating shortcut.", ex);
            }
        }

        /// <summary>
        /// Both the platform and the action must be configured, otherwise an ImportException is
        /// thrown before any URL is built.
        /// </summary>
        public static string GetObjectUrl(this ObjVerEx obj, UrlTargetPlatform? targetPlatform, MFilesURLType? action)
        {
            if (targetPlatform == null)
            {
                throw new ImportException("Shortcut link target platform not configured.");
            }

            if (action == null)
            {
                throw new ImportException("Shortcut link action not configured.");
            }

            return UrlHelper.GetObjectUrl(obj, targetPlatform.Value, false, action.Value);
        }
    }
}
