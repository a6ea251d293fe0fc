/*
 * Copies file attribute values into object properties. For each mapping it resolves the property
 * definition from the vault, reads the attribute as a string through the connection and converts
 * it to the property's data type. SetFileAttributeProperties applies the configured error behavior
 * while filling a builder. TryCreatePropertyValue instead turns any failure into a false result
 * with a logged warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Extensions
{
    public static class ImportedObjectFileAttributePropertyExtensions
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static void SetFileAttributeProperties(this MFPropertyValuesBuilder builder, IEnumerable<ImportedObjectFileAttributeProperty> attributeProperties, ErrorHandlingBehaviour? errorHandlingBehaviour, IEnumerable<SourceObjectFileClassExt> files, Vault vault, FileSystemConnection connection , string path, string identifier)
        {
            // The remote path recorded by the first downloaded file is preferred for reading
            // attributes. The given path is used only when no file carries one.
            string sfRemotePath = files?.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f?.RemoteFilePath))?.RemoteFilePath;
            if (string.IsNullOrWhiteSpace(sfRemotePath))
            {
                sfRemotePath = path;
            }

            foreach (var property in attributeProperties ?? new List<ImportedObjectFileAttributeProperty>())
            {
                try
                {
                    // A null mapping yields no value and is skipped without error.
                    PropertyValue propVal = property == null ? null : CreatePropertyValue(property, vault, connection, sfRemotePath, identifier);
                    // Failures inside value creation reach the error handling below.
                    if (propVal != null)
                    {
                        builder?.Values?.SetProperty(propVal.PropertyDef, propVal.Value);
                    }
                }
                catch (Exception ex)
                {
                    // Stop aborts the remaining mappings with an ImportException. Any other value,
                    // including null, logs a warning and continues.
                    if (errorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        throw new ImportException($"Error setting file attribute property {property?.ObjectProperty}. " +
                                                  $"Stopping rule execution because property error handling behaviour set to Stop.", ex);
                    }

                    Log.Warn(ex, "Error setting file attribute property {ObjectProperty}. Continuing rule execution because error handling behaviour set to Continue.",
                        property?.ObjectProperty);
                }
            }

        }

        /// <summary>
        /// On failure the out value is null and the exception is only logged.
        /// </summary>
        public static bool TryCreatePropertyValue(this ImportedObjectFileAttributeProperty property, Vault vault, FileSystemConnection connection, string filePath, string importPrefix, out PropertyValue propertyValue)
        {
            try
            {
                propertyValue = CreatePropertyValue(property, vault, connection, filePath, importPrefix);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error creating property value for file attribute {FileAttr} and property {Prop}.", property.FileAttribute, property.ObjectProperty);
                propertyValue = null;
                return false;
            }
        }

        /// <summary>
        /// ObjectProperty is cast to int and used as the property definition ID. An unknown ID, or
        /// a null vault, raises FileTransferException.
        /// </summary>
        private static PropertyValue CreatePropertyValue(ImportedObjectFileAttributeProperty property, Vault vault,FileSystemConnection connection, string filePath, string importPrefix)
        {
            var propDef = vault?.PropertyDefOperations?.GetPropertyDef((int)property.ObjectProperty);
            if (propDef == null)
            {
                throw new FileTransferException($"Invalid property: {property.ObjectProperty}.");
            }

            // importPrefix and RegexPattern are passed through to the attribute reader. A null
            // FileAttribute leaves value null.
            string value = property.FileAttribute?.GetAttributeValue(connection, filePath, importPrefix, property.RegexPattern);
            
            var tv = new TypedValueClass();
            // SetValue converts the string to the definition's data type. Conversion failures
            // propagate to the caller's error handling.
            tv.SetValue(propDef.DataType, value);

            return new PropertyValueClass
            {
                PropertyDef = propDef.ID,
                TypedValue = tv
            };
        }
    }
}
