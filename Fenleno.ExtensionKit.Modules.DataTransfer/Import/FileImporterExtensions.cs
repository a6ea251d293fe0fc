/*
 * Extension methods that fill an imported object's property values builder and file collection.
 * The title step uses the file name without its extension when the connection reports that the
 * file exists, and otherwise the supplied identifier. The static property and file attribute
 * property steps walk the importer's configured setters. In both, the importer's
 * PropertyErrorHandlingBehaviour decides what a setter failure does: Stop turns it into an
 * ImportException, and any other value logs a warning and moves on to the next setter.
 * ToSourceFiles converts the extended file list into the API's source file collection.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    public static class FileImporterExtensions
    {
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static void SetImportedFileTitle(this MFPropertyValuesBuilder builder, int @class, FileSystemConnection connection, string filePath, string fileIdentifier)
        {
            // Derive title from file.
            string title = string.Empty;
            // Comparing with true is needed because a null connection yields a null bool; that
            // case skips the file lookup and falls through to the identifier.
            if (connection?.FileExists(filePath) == true)
            {
                title = connection?.GetFileNameWithoutExtension(filePath);
            }

            // If we have no good title from the file, we'll use the
            // supplied identifier.
            if (string.IsNullOrWhiteSpace(title))
            {
                // For example, "report.pdf" gives the title "report", but a blank or whitespace
                // name gives the identifier instead.
                title = fileIdentifier;
            }

            log.Trace("Using {ImportItemTitle} as title of imported item.", title);

            // The class id is cast to MFIdentifier for SetTitle; a null builder makes this a
            // no-op.
            builder?.SetTitle(title, (MFIdentifier)@class);
        }

        public static MFilesAPI.SourceObjectFilesClass ToSourceFiles(this IEnumerable<SourceObjectFileClassExt> files)
        {
            MFilesAPI.SourceObjectFilesClass sourceFiles = new MFilesAPI.SourceObjectFilesClass();
            // A null list yields an empty collection rather than an exception.
            var enumerable = files ?? new List<SourceObjectFileClassExt>();
            foreach (SourceObjectFileClassExt f in enumerable)
            {
                var file = (MFilesAPI.SourceObjectFile)f;
                // Each file is cast to the base API type and added with index -1, which appends it
                // after the files already added.
                sourceFiles.Add(-1, file);
            }
            return sourceFiles;
        }

        public static void SetStaticFileProperties(this MFPropertyValuesBuilder builder, FileImporter fileImporter, MFilesAPI.Vault vault)
        {
            // A missing list of static properties is treated as empty.
            var staticProperties = fileImporter.ImportedObjectStaticProperties ?? new List<StaticPropertySetter>();
            foreach (StaticPropertySetter p in staticProperties)
            {
                // Null setters are skipped without going through the error handling below.
                if (p == null)
                {
                    continue;
                }

                try
                {
                    var propertyValue = p.CreatePropertyValue(vault);
                    log.Trace("Set property {Property} to {PropertyValue}", p.Property, propertyValue?.TypedValue?.DisplayValue);
                    // Values are appended with Add, while the file attribute step uses SetProperty
                    // keyed by property definition.
                    builder?.Values?.Add(-1, propertyValue);
                }
                catch (Exception e)
                {
                    ErrorHandlingBehaviour? errorHandlingBehaviour = fileImporter?.Settings?.PropertyErrorHandlingBehaviour;
                    // If the importer or its settings is null, the nullable comparison is false
                    // and the error is only logged.
                    if (errorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        throw new ImportException($"Error setting property {p?.Property}. Stopping rule execution because property error handling behaviour set to Stop.", e);
                    }
                    log.Warn(e, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", p?.Property);
                }
            }
        }

        public static void SetFileAttributeProperties(this MFPropertyValuesBuilder builder, FileImporter fileImporter, IEnumerable<SourceObjectFileClassExt> files, MFilesAPI.Vault vault, FileSystemConnection connection, string path, string identifier)
        {
            // The first file with a non-blank RemoteFilePath is used; if there is none, the path
            // argument is used.
            string objectFileRemoteFilePath = files?.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f?.RemoteFilePath))?.RemoteFilePath;
            string remoteFilePath = null;
            if (!string.IsNullOrWhiteSpace(objectFileRemoteFilePath))
            {
                remoteFilePath = objectFileRemoteFilePath;
            }
            else
            {
                remoteFilePath = path;
            }

            // A null importer yields an empty list, so no file attribute properties are set.
            var fileAttributeProperties = fileImporter != null ? fileImporter.ImportedObjectFileAttributeProperties : null;
            var enumerable = fileAttributeProperties ?? new List<ImportedObjectFileAttributeProperty>();
            foreach (ImportedObjectFileAttributeProperty p in enumerable)
            {
                try
                {
                    // A null setter is skipped; an error creating the value reaches the error
                    // handling below.
                    var propertyValue = p?.CreatePropertyValue(vault, connection, remoteFilePath, identifier);
                    // A null setter or a null result is skipped silently and does not count as an
                    // error.
                    if (propertyValue == null)
                    {
                        continue;
                    }

                    builder?.Values?.SetProperty(propertyValue.PropertyDef, propertyValue.Value);
                }
                catch (Exception e)
                {
                    ErrorHandlingBehaviour? errorHandlingBehaviour = fileImporter?.Settings?.PropertyErrorHandlingBehaviour;
                    if (errorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        throw new ImportException($"Error setting file attribute property {p?.ObjectProperty}. Stopping rule execution because property error handling behaviour set to Stop.", e);
                    }
                    log.Warn(e, "Error setting file attribute property {ObjectProperty}. Continuing rule execution because error handling behaviour set to Continue.", p?.ObjectProperty);
                }
            }
        }
    }
}
