/*
 * Writes M-Files property values derived from simple file attributes into a property values
 * builder. One file path is chosen for all entries: the first non-blank RemoteFilePath among the
 * files, or else the local path argument. For each entry, CreatePropertyValue looks up the
 * property definition in the vault, resolves the attribute string, and wraps it in a TypedValue of
 * the definition's data type. With Stop, the first failure is rethrown as ImportException, so
 * later entries are not processed. With any other setting, including null, a failing entry is
 * logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Extensions
{
	public static class ImportedObjectFileSimpleAttributePropertyExtensions
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Entries set before a Stop failure stay in the builder.
		/// </summary>
		public static void SetFileAttributeProperties(
			this MFPropertyValuesBuilder builder,
			IEnumerable<ImportedObjectFileSimpleAttributeProperty> attributeProperties,
			ErrorHandlingBehaviour? errorHandlingBehaviour,
			IEnumerable<SourceObjectFileClassExt> files,
			Vault vault,
			FileSystemConnection connection,
			string path,
			string identifier
		)
		{
			// Take either first RemoteFilePath or local path.
			var filePath = files?.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f?.RemoteFilePath))?.RemoteFilePath;
			// For example, when every file has only a local path, no RemoteFilePath qualifies and
			// the path argument is used.
			if (string.IsNullOrWhiteSpace(filePath))
			{
                    filePath = path;
			}

			// A null list sets nothing and returns normally.
			foreach (var property in attributeProperties ?? new List<ImportedObjectFileSimpleAttributeProperty>())
			{
				try
				{
					PropertyValue propValue = null;

					// With Stop, an error building the value reaches the catch below; otherwise
					// it is logged inside TryCreatePropertyValue and the property is skipped.
					if (property != null
						&& (errorHandlingBehaviour == ErrorHandlingBehaviour.Stop
							? (propValue = CreatePropertyValue(property, vault, connection, filePath)) != null
							: property.TryCreatePropertyValue(vault, connection, filePath, out propValue))
						&& propValue != null && builder != null)
					{
						// A null builder or null Values skips the write without any error.
						builder.Values?.SetProperty(propValue.PropertyDef, propValue.Value);	
					}
				}
				catch (Exception e)
				{
					// A null errorHandlingBehaviour is not equal to Stop, so it gets the Continue
					// handling.
					if (errorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
					{
						throw new ImportException(
							$"Error setting file attribute property {property?.ObjectProperty}. " +
							"Stopping rule execution because property error handling behaviour set to Stop.",
							e
						);
					}
					Log.Warn(e, "Error setting file attribute property {ObjectProperty}. Continuing rule execution because error handling behaviour set to Continue.", property?.ObjectProperty);					
				}
			}
		}

		/// <summary>
		/// Catches every exception from building the value and logs it, so the caller sees false
		/// and a null value.
		/// </summary>
		private static bool TryCreatePropertyValue(
			this ImportedObjectFileSimpleAttributeProperty property,
			Vault vault,
			FileSystemConnection connection,
			string filePath,
			out PropertyValue propertyValue
		)
		{
			try
			{
				propertyValue = CreatePropertyValue(property, vault, connection, filePath);
				return true;
			}
			catch(Exception e)
			{
				Log.Warn(e, "Error creating property value for file attribute {FileAttr} and property {Prop}.", property.FileAttribute, property.ObjectProperty);
				propertyValue = null;
				return false;
			}			
		}

		private static PropertyValue CreatePropertyValue(
			ImportedObjectFileSimpleAttributeProperty property,
			Vault vault,
			FileSystemConnection connection,
			string filePath
			)
		{
			// The configured property identifier is cast to its integer ID for the vault lookup. A
			// missing vault and an unknown ID both end in the exception below.
			var propDef = (PropertyDef)vault?.PropertyDefOperations?.GetPropertyDef((int)property.ObjectProperty);
			if (propDef == null)
			{
				throw new FileTransferException($"Invalid property: {property.ObjectProperty}.");
			}
			// A null FileAttribute gives a null value, which is still passed to SetValue.
			var value = property.FileAttribute?.GetAttributeValue(connection, filePath);
			
			TypedValue val = new TypedValue();
			val.SetValue(propDef.DataType, value);

			// The result pairs the definition ID with the typed value so the caller can pass both
			// to SetProperty.
			return new PropertyValue{PropertyDef = propDef.ID, TypedValue = val};
		}
	}
}
