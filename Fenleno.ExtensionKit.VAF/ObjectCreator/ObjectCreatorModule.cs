/*
 * Runs configured rules that create new objects from a trigger object, reading settings from the
 * app configuration's ObjectCreator section. In the non-transactional context a rule is handed to
 * an extension method by name; in the transactional context it runs here. Each configured new
 * object in a rule is created either from template objects or manually, once or once per lookup in
 * an iterator property. Property values come from the rule's setters plus the iterator item and
 * index. These are merged over template or fresh property collections, and references to the
 * created objects are then written back to the source and search result. Failures are logged per
 * new object and rethrown only when the rule suspends the transaction.
 */
using System;
using MFilesAPI;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Common;
using Serilog.Context;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Config.ObjectCreator;
using Fenleno.ExtensionKit.VAF.ObjectCreator.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.ObjectCreator
{
	public class ObjectCreatorModule : TriggerBasedModule<VAF.Config.ObjectCreator.Configuration, CreateObjectRule, AdvancedModuleSettings>
	{
		#region VAF Setup

		public override ushort EventId => 8010;
		public override string Key => "ObjectCreator";
		public override string Name => "Extended object creation";
		public override string Description => "Define rules for automatic object creation.";

		public ObjectCreatorModule(IApplicationLicense license, VAF.Config.Configuration config) : base(license, config)
		{
		}

		/// <summary>
		/// A null app config yields null instead of throwing on the member access.
		/// </summary>
		public sealed override VAF.Config.ObjectCreator.Configuration GetConfigFromAppConfig(VAF.Config.Configuration appConfig)
		{
			if (appConfig == null)
				return null;

			return appConfig.ObjectCreator;
		}

		protected override void ExecuteRule(MFiles.VAF.Common.ObjVerEx triggerObj, MFiles.VAF.Common.ObjVerEx vaultSearchResult, CreateObjectRule rule, ExecutionContext executionContext, int currentUserID = -1)
		{
			// A missing trigger or rule, or a disabled rule, is skipped silently in every context.
			if (triggerObj == null || rule == null || !rule.Enabled)
				return;

			if(executionContext == ExecutionContext.NonTransactional)
			{
				// In this context no object is created here: the rule is passed by name to the
				// extension method, along with the trigger, the search result and the user, and
				// the return stops it running twice.
				ExecuteExtMethod("ObjectCreatorRule", new ObjectCreatorModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
				return;
			}

			// Any context value other than the two checked ones does nothing.
			if (executionContext == ExecutionContext.Transactional)
				ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID);
		}

		#endregion

		/// <summary>
		/// Executes <paramref name="rule"/> on <paramref name="source"/>.
		/// </summary>
		/// <param name="source">Source to create object(s) from.</param>
		/// <param name="searchResult">Search result object.</param>
		/// <param name="rule">Rule to execute.</param>
		/// <param name="currentUserID">The current user's ID.</param>
		public void ExecuteRule(ObjVerEx source, ObjVerEx searchResult, CreateObjectRule rule, int currentUserID = -1)
		{
			// The rule name and business-critical flag are pushed before the null check, so every
			// log line in this block carries them, including the warnings; the null-conditional
			// keeps a null rule from throwing here.
			using (LogContext.PushProperty("Rule", rule?.Name))
			using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				if (source == null || rule == null)
					return;

				// A null NewObjects list counts as empty and reaches the warning branch.
				NewObject[] newObjects = rule.NewObjects?.ToArray() ?? new NewObject[0];
				if (!newObjects.Any())
				{
					Serilog.Log.Warning("Error creating objects using rule on source {Obj}. No new objects configured.", source.UniqueObjectID());

					// Only SuspendTransaction turns an empty configuration into an exception;
					// other behaviours log and return.
					if (rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.SuspendTransaction)
						throw new Exception($"Error creating objects using rule '{rule.Name}'. No new objects configured.");
					else
						return;
				}

				// Each new object is handled on its own: a failure is logged and, unless the rule
				// suspends the transaction, the loop goes on to the next one.
				for (int i = 0; i < newObjects.Length; i++)
				{
					try
					{
						// Iteration applies only when an iterator property is set and resolved;
						// otherwise a single creation pass runs.
						if (newObjects[i].AdvancedSettings?.IteratorProperty != null && 
							newObjects[i].AdvancedSettings.IteratorProperty.IsResolved)
						{
							// j is a 1-based counter passed on as the iterator index, so three
							// lookups give passes with i = 1, 2, 3; the log's Idx stays the new
							// object's position (i + 1).
							int j = 0;
							// A null lookup result gives zero passes, so nothing is created or
							// logged for this new object.
							foreach (Lookup item in source.GetLookups(newObjects[i].AdvancedSettings.IteratorProperty)?.Cast<Lookup>() ?? new Lookup[0])
							{
								CreateObjectAndAddReferences(source, searchResult, newObjects[i], iteratorItem: item, i: ++j, currentUserID);
								Serilog.Log.Information("Created {Idx}. object for iterator item {Item} using rule on source {Obj}.", i + 1, item?.DisplayValue, source?.UniqueObjectID());
							}
						}
						else
						{
							CreateObjectAndAddReferences(source, searchResult, newObjects[i], iteratorItem: null, i: null, currentUserID);
							Serilog.Log.Information("Created {Idx}. object using rule on source {Obj}.", i + 1, source?.UniqueObjectID());
						}
					}
					catch (Exception ex)
					{
						// The exception text is interpolated into the template, so the doubled
						// braces keep {Idx} and {Obj} as Serilog placeholders.
						Serilog.Log.Warning($"Error creating {{Idx}}. object using rule on source {{Obj}}. {ex.AllErrorMessages()}", i + 1, source?.UniqueObjectID());

						// The rethrow wraps the original exception and skips all remaining new
						// objects of this rule.
						if (rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.SuspendTransaction)
							throw new Exception($"Error creating {i + 1}. object using rule '{rule.Name}'.", ex);
					}
				}
			}
		}

		#region Helper methods

		private void CreateObjectAndAddReferences(ObjVerEx source, ObjVerEx searchResult, NewObject newObject, Lookup iteratorItem = null, int? i = null, int currentUserID = -1)
		{
			// References are written only after creation succeeds, so a creation failure skips the
			// reference step entirely.
			IEnumerable<ObjVerEx> created = CreateObject(source, searchResult, newObject, iteratorItem, i);
			AddCreatedObjectReferences(created, newObject, source, searchResult, currentUserID);
		}

		private IEnumerable<ObjVerEx> CreateObject(ObjVerEx source, ObjVerEx searchResult, NewObject newObject, Lookup iteratorItem = null, int? i = null)
		{
			if (newObject == null)
				throw new Exception("Rule not configured properly. New object is not configured.");

			IEnumerable<ObjVerEx> created = null;
			switch (newObject.Type)
			{
				// An unknown type leaves created null, which AddCreatedObjectReferences treats as
				// an empty list.
				default:
					break;
				case CreateType.FromTemplate:
					created = CreateObjectFromTemplates(source, searchResult, newObject, iteratorItem, i);
					break;
				case CreateType.Manually:
					created = new ObjVerEx[] { CreateObjectManually(source, searchResult, newObject, iteratorItem, i) };
					break;
			}
			return created;
		}

		private void AddCreatedObjectReferences(IEnumerable<ObjVerEx> created, NewObject rule, ObjVerEx source, ObjVerEx searchResult, int currentUserID = -1)
		{
			// Both reference updates are attempted even if the first fails; their errors are
			// collected and thrown together as one AggregateException.
			List<Exception> exceptions = new List<Exception>();
			List<ObjVerEx> createdList = created?.ToList() ?? new List<ObjVerEx>();
			try
			{
				// Nothing is written when no objects were created.
				if (rule?.NewObjectRefOnSource != null && createdList.Any())
					UpdateReferencePropertyOnObject(source, rule.NewObjectRefOnSource, createdList, currentUserID);
			}
			catch (Exception ex)
			{
				exceptions.Add(new Exception($"Error adding created object(s) reference to object {source?.UniqueObjectID()}.", ex));
			}
			try
			{
				if (rule?.NewObjectRefOnSearchResult != null && createdList.Any())
					UpdateReferencePropertyOnObject(searchResult, rule.NewObjectRefOnSearchResult, createdList, -1);
			}
			catch (Exception ex)
			{
				exceptions.Add(new Exception($"Error adding created object(s) reference to object {searchResult?.UniqueObjectID()}.", ex));
			}
			if (exceptions.Any())
				throw new AggregateException(exceptions.ToArray());
		}

		private IEnumerable<ObjVerEx> CreateObjectFromTemplates(ObjVerEx source, ObjVerEx searchResult, NewObject rule, Lookup iteratorItem = null, int? i = null)
		{
			// A null rule and a null TemplateType both fail the pattern match and throw.
			if (!(rule?.TemplateType is TemplateType type))
				throw new Exception("Rule not configured properly. Template type is not configured.");
			List<ObjVerEx> templates = new List<ObjVerEx>();

			switch (type)
			{
				// Every type but Static lands here; only ReferenceOnSource fetches templates, any
				// other leaves the list empty, so nothing is created.
				default:
					if (type == TemplateType.ReferenceOnSource)
						templates = GetTemplatesFromReference(source, rule);
					break;
				case TemplateType.Static:
					templates = GetStaticTemplates(source, rule);
					break;
			}

			List<ObjVerEx> created = new List<ObjVerEx>();
			// One object is created per template, so two referenced templates give two created
			// objects, all of which later receive references.
			foreach (ObjVerEx template in templates ?? new List<ObjVerEx>())
			{
				created.Add(CreateObjectFromTemplate(source, template, searchResult, rule, iteratorItem, i));
			}
			return created;
		}

		private static List<ObjVerEx> GetStaticTemplates(ObjVerEx source, NewObject rule)
		{
			if (source == null || rule == null)
				return null;

			// Both the template's object type and its ID must be set.
			if (rule.TemplateObject?.Type is null || rule.TemplateObject.Type.IsEmpty || !rule.TemplateObject.ID.HasValue)
				throw new Exception("Rule not configured properly. Template object is not selected.");

			Vault vault = source.Vault;
			ObjVer template = vault?.ObjectOperations?.GetLatestObjVerEx(new ObjIDClass() { ID = rule.TemplateObject.ID.Value, Type = rule.TemplateObject.Type }, true, false, false) ?? null;
			return new List<ObjVerEx> { new ObjVerEx(source.Vault, template) };
		}

		private static List<ObjVerEx> GetTemplatesFromReference(ObjVerEx source, NewObject rule)
		{
			// A missing rule or property counts as not selected and throws, before the null-source
			// case is checked.
			if (rule?.TemplateProperty?.IsEmpty ?? true)
				throw new Exception("Rule not configured properly. Template property is not selected.");

			if (source == null)
				return null;

			// The templates are the objects the source references through the template property.
			return source.GetDirectReferences(rule.TemplateProperty, false, true);
		}

		private ObjVerEx CreateObjectFromTemplate(ObjVerEx source, ObjVerEx template, ObjVerEx searchResult, NewObject rule, Lookup iteratorItem = null, int? i = null)
		{
			// Returns null rather than throwing when the source or template is missing.
			if (source == null || template == null)
				return null;

			List<PropertyValue> propsToSet;
			SourceObjectFiles files;

			// Preparation errors are reported as template errors, separate from the creation
			// errors below.
			try
			{
				propsToSet = GetPropertiesToSet(source, searchResult, rule, iteratorItem, i);

				// Files are read after the properties so the computed name can rename the copied
				// files.
				files = GetFilesFromTemplate(source, template, propsToSet, rule);
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting template " + template.UniqueObjectID() + " for object creation.", ex);
			}

			try
			{
				// Starting from a clone keeps the template's own properties unchanged.
				PropertyValues newProps = template.Properties.Clone();

				// The single-file flag is true only for exactly one file; zero, several or null
				// files give false, replacing the template's flag.
				bool singleFile = files?.Count == 1;
				newProps.RemoveProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFile);
				var singleFileProp = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFile };
				singleFileProp.Value?.SetValue(MFDataType.MFDatatypeBoolean, singleFile);
				newProps?.Add(-1, singleFileProp);

				// Rule values then overwrite template values, and the forced workflow follows the
				// template's class.
				UpdatePropertyCollectionFromSource(newProps, source, rule, propsToSet);
				newProps?.SetForcedWorkflow(template.Class, source.Vault);

				// If the vault or its operations are null the ID falls back to -1; the result is
				// addressed as version 1 of the new ID.
				int newObjID = source.Vault?.ObjectOperations?.CreateNewObjectExQuick(template.Type, newProps, files, singleFile, true) ?? -1;

				return new ObjVerEx(source.Vault, template.Type, newObjID, 1);
			}
			catch(Exception ex)
			{
				throw new Exception("Error creating new object from template " + template?.UniqueObjectID() + ".", ex);
			}
		}

		private SourceObjectFiles GetFilesFromTemplate(ObjVerEx source, ObjVerEx template, IEnumerable<PropertyValue> properties, NewObject rule)
		{
			if (source == null || template == null || rule == null)
				return null;

			// Files come from the template's version; null means nothing is copied, so the
			// caller's single-file flag is false.
			ObjectFiles files = source.Vault?.ObjectFileOperations?.GetFiles(template.ObjVer);
			if (files == null)
				return null;

			SourceObjectFiles sourceFiles = MFFileHelper.ObjectFilesToSourceFiles(source.Vault, files);

			// Renaming runs only when RenameFiles is enabled.
			if (!rule.RenameFiles)
				return sourceFiles;

			ObjectClass templateClass = source.Vault?.ClassOperations?.GetObjectClass(template.Class) ?? null;
			if (templateClass == null)
				return sourceFiles;

			// Only files whose title equals the template's name, made file-name safe, are renamed;
			// a template named "Offer" with files "Offer" and "Annex" renames only the first.
			string templateObjectName = template.GetPropertyText(templateClass.NamePropertyDef)?.ToValidFileName();

			// The new name comes only from the rule's property values; if they do not set the
			// class's name property, the titles are kept.
			string newObjName = properties?.FirstOrDefault(p => p?.PropertyDef == templateClass.NamePropertyDef)?.GetValueAsUnlocalizedText()?.ToValidFileName();
			if (string.IsNullOrWhiteSpace(newObjName))
				return sourceFiles;

			foreach (SourceObjectFile file in sourceFiles ?? new SourceObjectFilesClass())
			{
				if (file != null && file.Title == templateObjectName)
					file.Title = newObjName;
			}
			return sourceFiles;
		}

		private ObjVerEx CreateObjectManually(ObjVerEx source, ObjVerEx searchResult, NewObject rule, Lookup iteratorItem = null, int? i = null)
		{
			if (source == null || rule == null)
				return null;

			try
			{
				// An object type is required; the class comes from the rule or, failing that, from
				// a Class value among the computed properties.
				if (rule.ObjType == null)
					throw new Exception("Rule not configured properly. New object's type must be set.");
				List<PropertyValue> propsToSet = GetPropertiesToSet(source, searchResult, rule, iteratorItem, i);
				int? objClassID = rule.Class?.ID ?? propsToSet?.FirstOrDefault(p => p?.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass)?.TypedValue?.GetLookupID();
				if (objClassID == null)
					throw new Exception("Rule not configured properly. New object's class must be set.");

				{
					// A fresh collection holds only the class; all other values come from the rule
					// values merged next.
					PropertyValues newProps = new PropertyValues();
					PropertyValue newClass = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
					newClass.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, objClassID.Value);
					newProps.Add(-1, newClass);

					UpdatePropertyCollectionFromSource(newProps, source, rule, propsToSet);

					newProps.SetForcedWorkflow(objClassID.Value, source.Vault);

					// No files are passed and single-file is false, so the manual object has no
					// files.
					int newObjID = source.Vault?.ObjectOperations?.CreateNewObjectExQuick(rule.ObjType.ID, newProps, null, false, true) ?? -1;
					return new ObjVerEx(source.Vault, rule.ObjType.ID, newObjID, 1);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Error creating new object.", ex);
			}
		}

		private void UpdatePropertyCollectionFromSource(PropertyValues propsToUpdate, ObjVerEx source, NewObject rule, List<PropertyValue> newValues)
		{
			// The listed properties are stripped first, so values carried over from a template
			// clone survive only if the rule sets them again.
			int[] propsToRemove = Constants.PropertiesToRemoveOnObjectCreation ?? new int[0];
			foreach(int prop in propsToRemove)
				propsToUpdate.RemoveProperty(prop);

			foreach (PropertyValue newValue in newValues ?? new List<PropertyValue>())
			{
				if (newValue != null)
				{
					// Remove-then-add replaces any earlier value for the same property, so later
					// entries win over earlier ones and over template values.
					propsToUpdate.RemoveProperty(newValue.PropertyDef);
					propsToUpdate?.Add(-1, newValue);
				}
			}

			var sourceRef = rule?.SourceObjectRefOnNew?.Property ?? null;
			// The source reference is applied last and merged with any value already in the
			// collection.
			if (sourceRef != null)
				UpdateSourceReferenceInNewObject(propsToUpdate, source?.Vault, rule.SourceObjectRefOnNew, source);
		}

		private List<PropertyValue> GetPropertiesToSet(ObjVerEx source, ObjVerEx searchResult, NewObject rule, Lookup iteratorItem, int? i)
		{
			// An empty list rather than null is returned, so callers can iterate it directly.
			List<PropertyValue> propertiesToSet = new List<PropertyValue>();
			if (rule == null || source == null)
				return propertiesToSet;

			if (rule.Properties?.Any() ?? false)
			{
				// The configured setters are evaluated against both the source and the search
				// result.
				IEnumerable<PropertyValue> properties = PropertySetterWithValueFrom.CreatePropertyValues(rule.Properties, source, searchResult);
				if (properties != null)
					propertiesToSet.AddRange(properties);
			}

			if (iteratorItem != null &&
				rule.AdvancedSettings?.IteratorItemProperty != null &&
				rule.AdvancedSettings.IteratorItemProperty.IsResolved)
			{
				PropertyDef iteratorProp = source.Vault?.PropertyDefOperations?.GetPropertyDef(rule.AdvancedSettings.IteratorItemProperty);
				TypedValue tv = new TypedValue();
				// A single-select lookup property gets the item directly; any other data type, or
				// a property definition that could not be read, gets a one-item multi-select
				// lookup.
				if (iteratorProp != null && iteratorProp.DataType == MFDataType.MFDatatypeLookup)
					tv.SetValueToLookup(iteratorItem);
				else
				{
					Lookups lookups = new Lookups();
					lookups.Add(-1, iteratorItem);
					tv.SetValueToMultiSelectLookup(lookups);
				}
				propertiesToSet.Add(PropertyValueCreation.CreateProperty(iteratorProp, tv));
			}

			if (iteratorItem != null && 
				rule.AdvancedSettings?.IteratorIndexProperty != null && 
				rule.AdvancedSettings.IteratorIndexProperty.IsResolved)
			{
				PropertyDef iteratorIndexProp = source.Vault?.PropertyDefOperations?.GetPropertyDef(rule.AdvancedSettings.IteratorIndexProperty);
				TypedValue tv = new TypedValue();
				// The index is the 1-based counter from ExecuteRule and is set only when an
				// iterator item exists, so non-iterated creations get no index.
				tv.SetValue(MFDataType.MFDatatypeInteger, i);
				propertiesToSet.Add(PropertyValueCreation.CreateProperty(iteratorIndexProp, tv));
			}

			return propertiesToSet;
		}

		private void UpdateSourceReferenceInNewObject(PropertyValues host, Vault vault, Reference reference, params ObjVerEx[] newPropValues)
		{
			try
			{
				if (host == null || reference?.Property == null)
					return;

				if (vault == null)
					throw new Exception("Vault reference was null.");

				// The value already in the collection is read so the merge can keep it.
				PropertyValue oldValue = host.GetProperty((int)reference.Property);

				// The params array lets the single source object be passed as the new reference.
				PropertyValue newValue = UpdateReferenceProperty(vault, reference.Property, oldValue, newPropValues, reference.MultiSelectLookupBehaviour);
				host.RemoveProperty((int)reference.Property);
				host.Add(-1, newValue);
			}
			catch(Exception ex)
			{
				throw new Exception($"Error setting property {reference?.Property}.", ex);
			}
		}

		private void UpdateReferencePropertyOnObject(ObjVerEx host, Reference reference, IEnumerable<ObjVerEx> newValues, int currentUserID = -1)
		{
			try
			{
				if (host == null || reference?.Property == null)
					return;

				Vault vault = host.Vault;
				if (vault == null)
					throw new Exception("Vault reference was null.");

				// The latest version is reloaded before editing instead of using host as passed.
				ObjVerEx source = new ObjVerEx(vault, vault?.ObjectOperations?.GetLatestObjVerEx(host.ObjID, true, false, false));

				PropertyValue oldValue = source.GetProperty(reference.Property);

				PropertyValue newValue = UpdateReferenceProperty(vault, reference.Property, oldValue, newValues, reference.MultiSelectLookupBehaviour);
				// The flag from StartRequireCheckedOut is handed back to EndRequireCheckedOut;
				// modified-by is set only when the flag is false and currentUserID is 0 or more,
				// so the -1 default leaves it unchanged.
				bool stillCheckedOut = source.StartRequireCheckedOut();
				source.SaveProperty(newValue);
				if (!stillCheckedOut && currentUserID >= 0)
					source.TrySetModifiedBy(currentUserID);
				source.EndRequireCheckedOut(stillCheckedOut);
			}
			catch (Exception ex)
			{
				throw new Exception($"Error updating property {reference?.Property} on object {host?.UniqueObjectID()}.", ex);
			}
		}

		private PropertyValue UpdateReferenceProperty(Vault vault, MFIdentifier prop, PropertyValue oldValue, IEnumerable<ObjVerEx> newValues, MultiSelectLookupBehaviour multiSelectLookupBehaviour)
		{
			if (vault == null)
				throw new Exception("Vault reference was null.");
			// Only the IDs of created objects are used, skipping nulls.
			IEnumerable<int> newValsIDs = newValues?.Where(o => o != null).Select(o => o.ID) ?? new List<int>();

			// Existing lookup item IDs are gathered; a missing old value counts as no existing
			// references.
			List<int> existingVals = oldValue?.TypedValue?.GetValueAsLookups()?.Cast<Lookup>()?.Where(l => l != null).Select(l => l.Item)?.ToList() ?? new List<int>();

			// The configured MultiSelectLookupBehaviour decides how existing and new IDs are
			// combined into the returned value.
			return multiSelectLookupBehaviour.ApplyMultiSelectLookupBehaviour(prop, vault, existingVals, newValsIDs);
		}

		#endregion
	}
}
