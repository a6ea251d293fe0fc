/*
 * Configures one mapping from an imported file's attribute to a text or boolean vault property and
 * builds the matching PropertyValue. CreatePropertyValue resolves the property definition, fetches
 * the attribute string through the attribute extensions and types it by the property's data type.
 * TryCreatePropertyValue turns any failure into a logged warning and false. The collection
 * extension runs this for every configured mapping and yields only the values that succeed.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]
    public class ImportedObjectFileAttributeProperty
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [DataMember(Name = "FileAttribute", Order = 1)]
        [JsonConfEditor(IsRequired = true, Label = "File attribute", HelpText = "File attribute to set as object property.")]
        public ImportedFileAttribute? FileAttribute { get; set; } = null;

        /// <summary>
        /// Shown in the editor only when the sibling FileAttribute is FilePathRegex or
        /// FilenameRegex.
        /// </summary>
        [DataMember(Name = "RegexPattern", Order = 2)]
        [JsonConfEditor(IsRequired = false, Label = "Regex pattern", HelpText = "Regex pattern to use.", Hidden = true,
            ShowWhen = ".parent{ " +
            "._children{ .key == 'FileAttribute' && .value == 'FilePathRegex' } " +
            "||._children{ .key == 'FileAttribute' && .value == 'FilenameRegex' } }")]
        public string RegexPattern { get; set; } = null;

        [DataMember(Name = "ObjectProperty", Order = 10)]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeText, MFDataType.MFDatatypeBoolean })]
        [JsonConfEditor(IsRequired = true, Label = "Object property", HelpText = "Object property to set.")]
        public MFIdentifier ObjectProperty { get; set; } = null;

        /// <summary>
        /// Every exception, including a missing property or a blank regex pattern, is caught here,
        /// so callers only see false and a null value.
        /// </summary>
        public bool TryCreatePropertyValue(Vault vault, FileSystemConnection connection, string filePath, string importPrefix, out PropertyValue propertyValue)
        {
            try
            {
                propertyValue = CreatePropertyValue(vault, connection, filePath, importPrefix);

                return true;
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error creating property value for file attribute {FileAttr} and property {Prop}.",
                    FileAttribute, ObjectProperty);

                propertyValue = null;

                return false;
            }
        }

        public PropertyValue CreatePropertyValue(Vault vault, FileSystemConnection connection, string filePath, string importPrefix)
        {
            // A null vault or property operations object also ends in a null definition and the
            // exception below.
            var propertyDef = vault?.PropertyDefOperations?.GetPropertyDef(ObjectProperty);

            if (propertyDef is null)
                throw new DataTransferException($"Invalid property: {ObjectProperty}.");

            // An unset FileAttribute leaves attrValue null, which is still passed on to SetValue.
            var attrValue =
                FileAttribute?.GetAttributeValue(connection, filePath, importPrefix, RegexPattern);

            var typedValue = new TypedValue();

            typedValue.SetValue(propertyDef.DataType, attrValue);

            return new PropertyValue
            {
                PropertyDef = propertyDef.ID,
                TypedValue = typedValue
            };
        }

    }

    public static class ImportedObjectFileAttributePropertyExtensions
    {
        /// <summary>
        /// Lazy: nothing is created until the result is enumerated, and each enumeration repeats
        /// the vault lookups. The identifier argument is passed on as the import prefix.
        /// </summary>
        public static IEnumerable<PropertyValue> CreatePropertyValues(
            this IEnumerable<ImportedObjectFileAttributeProperty> fileAttributeProperties, Vault vault, FileSystemConnection connection, string filePath, string identifier)
        {
            foreach (var fileAttributeProperty in fileAttributeProperties ?? new ImportedObjectFileAttributeProperty[] { })
                if (fileAttributeProperty.TryCreatePropertyValue(vault, connection, filePath, identifier, out var propertyValue))
                    if (!(propertyValue is null)) yield return propertyValue;
        }
    }
}
