/*
 * Turns a DuplicateObject rule into ObjectForCreation descriptions by copying template objects.
 * DuplicateObjectFromTemplates chooses the templates from the rule's template type. For each
 * template, DuplicateObjectFromTemplate starts from the template's properties and overlays values
 * from GetPropertiesToSet. It then sets the single-file flag, applies workflow handling for the
 * class and the removals, and bundles the result with the files to add. The iterator arguments
 * (lookup item, interval date and index) are passed down unchanged, so one call can stamp the
 * current iteration onto every copy it produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateAction;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator
{
	public static class DuplicateAction
	{
		/// <summary>
		/// Returns one entry per template, so an unhandled template type or a null template list
		/// yields an empty list. A null rule or a null template type throws before any template is
		/// fetched.
		/// </summary>
		public static IEnumerable<ObjectForCreation> DuplicateObjectFromTemplates(
			ObjVerEx source,
			ObjVerEx searchResult,
			DuplicateObject rule,
			int searchTimeout,
			ErrorHandlingBehaviour propertyErrorHandlingBehaviour,
			Lookup iteratorItem = null,
			DateTime? interval = null,
			int? i = null)
		{
			var result = new List<ObjectForCreation>();

			var templateType = rule?.TemplateType
			                   ?? throw new ObjectOperationsRuleException("Rule not configured properly. Template type is not configured.");

			var templates = new List<ObjVerEx>();

			// Source copies the triggering object itself, ReferenceOnSource follows the configured
			// property on the source, StaticObject uses the configured object, and SearchResult
			// runs the configured search bounded by searchTimeout.
			switch (rule.TemplateType)
			{
				case Config.TemplateType.Source:
					templates = new List<ObjVerEx> { source };
					break;
				case Config.TemplateType.ReferenceOnSource:
					templates = Helpers.GetTemplatesFromReference(source, rule.TemplateProperty);
					break;
				case Config.TemplateType.StaticObject:
					templates = Helpers.GetStaticTemplates(source, rule.TemplateObject);
					break;
				case Config.TemplateType.SearchResult:
					templates = Helpers.SearchForTemplates(source, rule.SearchForObject, searchTimeout);
					break;
			}

			foreach (var template in templates ?? new List<ObjVerEx>())
			{
				// Properties are recomputed for each template, and a null template adds a null
				// entry rather than being skipped.
				result.Add(DuplicateObjectFromTemplate(source, template, searchResult, rule, propertyErrorHandlingBehaviour, iteratorItem, interval, i));
			}

			return result;
		}

		/// <summary>
		/// The two try blocks keep failures in gathering values and files apart from failures in
		/// assembling the property collection, and each message names the template version.
		/// </summary>
		private static ObjectForCreation DuplicateObjectFromTemplate(
			ObjVerEx source,
			ObjVerEx template,
			ObjVerEx searchResult,
			DuplicateObject rule,
			ErrorHandlingBehaviour propertyErrorHandlingBehaviour,
			Lookup iteratorItem = null,
			DateTime? interval = null,
			int? i = null)
		{
			if (source == null || template == null)
			{
				return null;
			}

			List<PropertyValue> propertiesToSet;
			List<ObjectFileToAdd> filesToAdd;

			try
			{
				propertiesToSet = GetPropertiesToSet(source, searchResult, rule, propertyErrorHandlingBehaviour, iteratorItem, interval, i);
				// propertiesToSet is handed to the file helper together with RenameFiles, so it
				// has to be built first.
				filesToAdd = Helpers.GetFilesToAddFromTemplate(source, template, propertiesToSet, rule.RenameFiles).ToList();
			}
			catch (Exception ex)
			{
				throw new ObjectOperationsRuleException($"Error getting template {template.TryGetObjVerString()} for object duplication.", ex);
			}

			try
			{
				var propertiesForDuplication = new PropertyValues();

				// Starts from a copy of every template property, and index -1 appends at the end.
				foreach (PropertyValue property in template.Properties)
				{
					propertiesForDuplication.Add(-1, property);
				}

				// Gives true only when exactly one file is added, the template is a document and
				// the rule asks for single-file; for example, two files or a non-document template
				// give false.
				var isSingleFile = filesToAdd.Count == 1 && template.Type == (int) MFBuiltInObjectType.MFBuiltInObjectTypeDocument && rule.SingleFile;

				// Dropping any inherited single-file value before adding the recomputed one leaves
				// a single entry for that property.
				propertiesForDuplication.RemoveProperty((int) MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject);

				var singleFileProperty = new PropertyValue
				{
					PropertyDef = (int) MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject
				};

				singleFileProperty.Value?.SetValue(MFDataType.MFDatatypeBoolean, isSingleFile);
				propertiesForDuplication.Add(-1, singleFileProperty);

				// The order matters: rule values replace template values first, then workflow
				// handling for the template's class runs, and removals come last, so a property
				// listed for removal is dropped even if the rule set it.
				UpdatePropertyCollectionFromSource(propertiesForDuplication, propertiesToSet);
				MFilesHelpers.SetForcedWorkflow(propertiesForDuplication, template.Class, source.Vault);
				Helpers.RemovePropertiesForRemoval(rule.PropertiesForRemoval, propertiesForDuplication);

				// The new object's type comes from the template, not from the source.
				return new ObjectForCreation(template.Type, propertiesForDuplication, filesToAdd, rule, isSingleFile);
			}
			catch (Exception ex)
			{
				throw new ObjectOperationsRuleException($"Error duplicating new object from template {template.TryGetObjVerString()}.", ex);
			}
		}

		/// <summary>
		/// Updates a <see cref="PropertyValues"/> collection with property from <see cref="List{PropertyValue}"/>.
		/// </summary>
		/// <param name="propsToUpdate"> <see cref="PropertyValues" />. </param>
		/// <param name="newValues"> <see cref="List{PropertyValue}" />. </param>
		private static void UpdatePropertyCollectionFromSource(PropertyValues propsToUpdate, List<PropertyValue> newValues)
		{
			// Clears the properties listed in Properties.RemoveOnObjectCreation so they are not
			// inherited from the template, though a new value below can add one back.
			foreach (var propDef in Properties.RemoveOnObjectCreation ?? new int[] { })
			{
				propsToUpdate.RemoveProperty(propDef);
			}

			foreach (var propVal in newValues ?? new List<PropertyValue>())
			{
				if (propVal == null)
				{
					continue;
				}

				// Remove-then-add replaces the template's value, and if newValues holds two
				// entries for the same property, the later one wins.
				propsToUpdate.RemoveProperty(propVal.PropertyDef);
				propsToUpdate?.Add(-1, propVal);
			}
		}

		/// <summary>
		/// Builds a list of properties to be set for an object being created.
		/// </summary>
		/// <param name="source"> Source object. </param>
		/// <param name="searchResult"> If this rule is executed after a search, result of a search. </param>
		/// <param name="rule"> Rule that's executing. </param>
		/// <param name="propertyErrorHandlingBehaviour"> Error handling behaviour. </param>
		/// <param name="iteratorItem"> Item from the iterator. </param>
		/// <param name="interval"> Interval date. </param>
		/// <param name="i"> Current iteration. </param>
		/// <returns> List of properties to be added. </returns>
		/// <exception cref="Exception">
		/// Exceptions are thrown when there is an error.
		/// </exception>
		private static List<PropertyValue> GetPropertiesToSet(
			ObjVerEx source,
			ObjVerEx searchResult,
			DuplicateObject rule,
			ErrorHandlingBehaviour propertyErrorHandlingBehaviour,
			Lookup iteratorItem,
			DateTime? interval,
			int? i)
		{
			var result = new List<PropertyValue>();

			if (rule == null || source == null)
			{
				return result;
			}

			if (rule.PropertiesToAdd?.Any() ?? false)
			{
				// Values may be drawn from the source or the search result, and the configured
				// error behaviour is passed to the setters.
				var propertiesToSet = PropertySetterWithValueFrom.CreatePropertyValues(rule.PropertiesToAdd, source, searchResult, propertyErrorHandlingBehaviour: propertyErrorHandlingBehaviour);

				if (propertiesToSet != null)
				{
					result.AddRange(propertiesToSet);
				}
			}

			// At most one iterator branch adds properties after the rule's setters, and an
			// iterator type not listed here adds nothing.
			switch (rule.IteratorType)
			{
				case IteratorType.LookupProperty:
					SetLookupIteratorItem(source, rule, iteratorItem, i, result);
					break;
				case IteratorType.IntegerProperty:
				case IteratorType.Static:
					{
						// With i = 3, the configured integer property gets 3; a missing index or
						// an unresolved property adds nothing.
						if (i.HasValue && rule.IntegerIteratorItemProperty != null && rule.IntegerIteratorItemProperty.IsResolved)
						{
							var propDef = source.Vault?.PropertyDefOperations?.GetPropertyDef((int) rule.IntegerIteratorItemProperty);
							var value = new TypedValue();
							value.SetValue(MFDataType.MFDatatypeInteger, i);

							result.Add(PropertyValueCreation.CreateProperty(propDef, value));
						}

						break;
					}
				case IteratorType.Interval:
					SetIntervalIteratorItem(source, rule, interval, i, result);
					break;
			}

			return result;
		}

		/// <summary>
		/// Writes the interval date and the iteration index; both writes need a date, so without
		/// one neither property is set even when i has a value.
		/// </summary>
		private static void SetIntervalIteratorItem(ObjVerEx source, DuplicateObject rule, DateTime? interval, int? i, List<PropertyValue> properties)
		{
			if (interval.HasValue && rule.DateIteratorItemProperty != null && rule.DateIteratorItemProperty.IsResolved)
			{
				var propDef = source.Vault?.PropertyDefOperations?.GetPropertyDef((int) rule.DateIteratorItemProperty);
				var value = new TypedValue();
				value.SetValue(MFDataType.MFDatatypeDate, interval);

				properties.Add(PropertyValueCreation.CreateProperty(propDef, value));
			}

			if (interval.HasValue && rule.IteratorIndexProperty != null && rule.IteratorIndexProperty.IsResolved)
			{
				var propDef = source.Vault?.PropertyDefOperations?.GetPropertyDef((int) rule.IteratorIndexProperty);
				var value = new TypedValue();
				value.SetValue(MFDataType.MFDatatypeInteger, i);

				properties.Add(PropertyValueCreation.CreateProperty(propDef, value));
			}
		}

		/// <summary>
		/// Writes the current lookup item and the index as separate properties, and each write is
		/// skipped when there is no item or its property is unresolved.
		/// </summary>
		private static void SetLookupIteratorItem(ObjVerEx source, DuplicateObject rule, Lookup iteratorItem, int? i, List<PropertyValue> properties)
		{
			if (iteratorItem != null && rule.LookupIteratorItemProperty != null && rule.LookupIteratorItemProperty.IsResolved)
			{
				var propDef = source.Vault?.PropertyDefOperations?.GetPropertyDef((int) rule.LookupIteratorItemProperty);

				var value = new TypedValue();

				// A single-select lookup target gets a plain lookup, while any other case,
				// including a null property definition, gets a one-item multi-select list.
				if (propDef != null && (MFDataType) propDef.DataType == MFDataType.MFDatatypeLookup)
				{
					value.SetValueToLookup(iteratorItem);
				}
				else
				{
					var itemAsList = new Lookups();
					itemAsList.Add(-1, iteratorItem);

					value.SetValueToMultiSelectLookup(itemAsList);
				}

				properties.Add(PropertyValueCreation.CreateProperty(propDef, value));
			}

			// As in the interval case, the index write depends on the iterator value being present
			// rather than on i.
			if (iteratorItem != null && rule.IteratorIndexProperty != null && rule.IteratorIndexProperty.IsResolved)
			{
				var propDef = source.Vault?.PropertyDefOperations?.GetPropertyDef((int) rule.IteratorIndexProperty);
				var value = new TypedValue();
				value.SetValue(MFDataType.MFDatatypeInteger, i);

				properties.Add(PropertyValueCreation.CreateProperty(propDef, value));
			}
		}
	}
}
