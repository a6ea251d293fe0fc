using MFiles.VAF.Common;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Exceptions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
	/// <summary>
	/// Base class for vault to vault sync actions.
	/// </summary>
	/// <seealso cref="Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions.IVaultToVaultAction" />
	/// <typeparam name="C">Type of the action configuration.</typeparam>
	public abstract class VaultToVaultActionBase<C> : IVaultToVaultAction
		where C : VaultToVaultActionConfiguration
	{
		#region Static members

		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		#endregion

		#region Private fields

		private readonly MFilesAPI.Vault vault;
		private readonly C action;
		private readonly int timeout;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the vault.
		/// </summary>
		/// <value>
		/// The vault.
		/// </value>
		public MFilesAPI.Vault Vault
		{
			get
			{
				return this.vault;
			}
		}

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <value>
		/// The configuration.
		/// </value>
		public C Configuration
		{
			get
			{
				return this.action;
			}
		}

		/// <summary>
		/// Gets the search timeout.
		/// </summary>
		/// <value>
		/// The search timeout.
		/// </value>
		public int SearchTimeout
		{
			get
			{
				return this.timeout;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Try to execute the action.
		/// </summary>
		/// <param name="source">Source object version (if available).</param>
		/// <param name="rule">Parent rule.</param>
		/// <returns>Returns true if successfull.</returns>
		public bool TryExecute(ObjVerEx source, VaultToVaultSyncRule rule)
		{
			try
			{
				// Any exception from Execute is logged as a warning and reported as false. Callers
				// see no exception and must check the result.
				this.Execute(source, rule);
				return true;
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Error executing {VaultToVaultAction} action in vault {TargetVault}.", this.GetType().Name, this.Vault?.Name);
				return false;
			}
		}

		/// <summary>
		/// Executes the action.
		/// </summary>
		/// <param name="source">Source object version (if available).</param>
		/// <param name="rule">Parent rule.</param>
		public abstract void Execute(ObjVerEx source, VaultToVaultSyncRule rule);

		/// <summary>
		/// Initializes a new instance of the <see cref="VaultToVaultActionBase{C}" /> class.
		/// </summary>
		/// <param name="vault">The vault.</param>
		/// <param name="rule">The rule.</param>
		/// <param name="configuration">Action configuration.</param>
		/// <exception cref="System.ArgumentNullException">
		/// vault;Vault not set.
		/// or
		/// vault;Action not configured.
		/// or
		/// rule;Invalid rule.
		/// </exception>
		protected VaultToVaultActionBase(MFilesAPI.Vault vault, VaultToVaultSyncRule rule, C configuration)
		{
			if (vault == null)
				throw new ArgumentNullException("vault", "Vault not set.");
			else
				this.vault = vault;
			if (configuration == null)
				throw new ArgumentNullException("vault", "Action not configured.");
			else
				this.action = configuration;
			if (rule == null)
				throw new ArgumentNullException("rule", "Invalid rule.");
			else
				this.timeout = rule.SearchTimeout;
		}

		/// <summary>
		/// Find object(s) based on conditions, property mappings etc.
		/// </summary>
		/// <param name="source">Source object.</param>
		/// <returns>
		/// Returns list of objects found.
		/// </returns>
		protected List<ObjVerEx> Find(ObjVerEx source)
		{
			var search = new MFSearchBuilder(this.Vault);

			// Object type
			var targetObjType = this.Configuration?.ObjType;

			if (targetObjType != null)
			{
				MFilesAPI.ObjType viewType = this.Configuration.ResolvedObjType;
				if (viewType != null)
				{
					// The type filter is added only when the type is both configured and resolved.
					// An unresolved type silently widens the search to all object types.
					search.ObjType(this.Configuration.ResolvedObjType.ID);
				}
			}

			// Class
			var targetClass = this.Configuration?.ObjClass;

			if (targetClass != null)
			{
				if (this.Configuration.ResolvedObjClass != null)
				{
					// As with the object type, an unresolved class drops the class filter rather
					// than failing.
					search.Class(this.Configuration.ResolvedObjClass.ID);
				}
			}

			// Status field conditions
			foreach (var condition in this.Configuration?.StatusFieldConditions
				?? Array.Empty<TargetVaultStatusFieldCondition>())
			{
				if (condition is null)
					continue;

				// Conditions may take values from the source object, so source can shape the
				// target search. Null entries are skipped.
				condition.AddToSearchConditions(search.Conditions, this.Vault, source);
			}

			// Property conditions
			foreach (var condition in this.Configuration?.PropertyConditions
				?? Array.Empty<TargetVaultPropertyCondition>())
			{
				if (condition is null)
					continue;

				condition.AddToSearchConditions(search.Conditions, this.Vault, source);
			}

			// Find
			var objVers = search.FindEx(MFilesAPI.MFSearchFlags.MFSearchFlagDisableRelevancyRanking
				, false
				, 0
				, this.SearchTimeout
				);

			return objVers;
		}

		/// <summary>
		/// Trie to create a new object in target vault based on the source and rule definition.
		/// </summary>
		/// <param name="source">Source object.</param>
		/// <param name="rule">Rule.</param>
		/// <param name="id">New target object ID.</param>
		/// <param name="error">Reference to the error.</param>
		/// <returns>Returns true on success, false otherwise.</returns>
		protected bool TryCreateObject(ObjVerEx source, VaultToVaultSyncRule rule, out int id, out Exception error)
		{
			try
			{
				// On failure id is -1 and error holds the wrapped exception. Nothing is logged
				// here, so the caller must report error.
				id = this.CreateObject(source, rule);
				error = null;
				return true;
			}
			catch (Exception ex)
			{
				id = -1;
				error = ex;
				return false;
			}
		}

		/// <summary>
		/// Create a new object in target vault based on the source and rule definition.
		/// </summary>
		/// <param name="source">Source object.</param>
		/// <param name="rule">Rule.</param>
		/// <returns>Returns the ID of new object.</returns>
		protected int CreateObject(ObjVerEx source, VaultToVaultSyncRule rule)
		{
			try
			{
				if (source == null)
					throw new InvalidOperationException("Source not set.");
				if (this.Configuration?.ResolvedObjType == null)
					throw new Exception("Invalid object type configured.");

				var propValuesBuilder = ConstructObjectProperties(source, rule);
				// An empty builder still passes. Only a null builder or null Values is rejected.
				if (propValuesBuilder?.Values == null)
					throw new Exception("Invalid object properties.");

				// This null check comes after Configuration was already dereferenced above, so it
				// can never fire in that path.
				if (this.Configuration == null)
					throw new Exception("Action not configured.");
				var files = this.Configuration.IncludeFiles ? MFiles.VAF.Common.MFFileHelper.ObjectFilesToSourceFiles(source.Vault, source) : null;
				// Check-in on create is allowed only for object type 0 with exactly one file. With
				// IncludeFiles off, files is null, the comparison is false and the object stays
				// checked out.
				var allowCheckIn = this.Configuration.ResolvedObjType.ID == (int)MFilesAPI.MFBuiltInObjectType.MFBuiltInObjectTypeDocument && files?.Count == 1;

				if (Vault?.ObjectOperations == null)
					throw new Exception("Reference to target vault is NULL.");
				// The files are read from the source vault and passed to the target vault. The
				// returned integer is the new object's ID.
				return Vault.ObjectOperations.CreateNewObjectExQuick(this.Configuration.ResolvedObjType.ID, propValuesBuilder.Values, files, allowCheckIn, true, null);
			}
			catch (Exception ex)
			{
				// Every failure, including the null checks above, is rewrapped so the message
				// names the target vault. The first cause is kept as the inner exception.
				throw new Exception($"Error creating new object in vault {Vault?.Name}.", ex);
			}
		}

		/// <summary>
		/// Constructs the new object properties based on property mapping settings.
		/// </summary>
		/// <param name="source">Source object.</param>
		/// <param name="rule">Rule.</param>
		/// <returns>Object properties.</returns>
		/// <exception cref="System.ArgumentNullException">source;Source object not set.</exception>
		private MFPropertyValuesBuilder ConstructObjectProperties(ObjVerEx source, VaultToVaultSyncRule rule)
		{
			if (source is null)
				throw new ArgumentNullException("source", "Source object not set.");
			if (this.Configuration is null)
				throw new Exception("Action not configured.");

			var builder = new MFPropertyValuesBuilder(this.Vault);
			// Unlike Find, creation requires a resolved class and throws here instead of skipping
			// it.
			if (this.Configuration.ResolvedObjClass is null)
				throw new Exception("Invalid object class configured.");
			else
				builder.SetClass(this.Configuration.ResolvedObjClass.ID);

			// At least one mapping is required. Null entries are then skipped, so a list of only
			// nulls gives an object with just the class set.
			if (this.Configuration.PropertyMappings is null || this.Configuration.PropertyMappings.Any() == false)
				throw new Exception("No property mappings configured.");

			foreach (var mapping in this.Configuration.PropertyMappings)
			{
				if (mapping is null)
					continue;

				try
				{
					// Both arguments are dynamic, so the MapProperty overload is chosen at run
					// time from what GetSourceValue returned: a PropertyDef reads the source
					// property, a string goes through text conversion. The empty-string default
					// also takes the string path. A null source value binds to no single overload,
					// and the binder exception is wrapped below with the mapping names.
					dynamic val = MapProperty(source, (dynamic)GetSourceValue(source, mapping), mapping, rule.PropertyErrorHandlingBehaviour, this.SearchTimeout);
					// A null mapped value is left out of the builder and not added as an empty
					// property.
					if (val != null)
						builder.Add(val.PropertyDef, val.TypedValue);
				}
				catch (Exception ex)
				{
					throw new Exception($"Error mapping property {mapping.SourceProperty} to property {mapping.Target} in vault {this.Vault?.Name}.", ex);
				}
			}

			return builder;
		}

		/// <summary>
		/// Map the property based on criteria.
		/// </summary>
		/// <param name="sourceObj">Source object version.</param>
		/// <param name="targetObj">Target object version.</param>
		/// <param name="targetPropVal">
		/// Value of target propertu
		/// </param>
		/// <param name="mapping">The mapping.</param>
		/// <param name="propertyErrorHandlingBehaviour">Behaviour on error.</param>
		/// <param name="timeoutMs">The timeout milliseconds.</param>
		/// <returns>
		/// Mapped value (if any).
		/// </returns>
		/// <exception cref="VaultToVaultActionBaseException">
		/// Mapping source not set.
		/// or
		/// Mapping target not set.
		/// </exception>
		protected MFilesAPI.PropertyValue MapProperty(ObjVerEx sourceObj, ObjVerEx targetObj, MFilesAPI.TypedValue targetPropVal, ReadPropertyMapping mapping, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, int timeoutMs = 60)
		{
			if (sourceObj is null)
				throw new VaultToVaultActionBaseException("Mapping source not set.");
			if (targetObj is null)
				throw new VaultToVaultActionBaseException("Mapping target not set.");

			return this.MapPropertyValueFromTarget(sourceObj, targetObj, mapping, timeoutMs, targetPropVal, propertyErrorHandlingBehaviour);
		}

		/// <summary>
		/// Map the property based on criteria.
		/// </summary>
		/// <param name="sourceObj">Source object version.</param>
		/// <param name="sourceProp">Source property value.</param>
		/// <param name="mapping">The mapping.</param>
		/// <param name="propertyErrorHandlingBehaviour">Behaviour on error.</param>
		/// <param name="timeoutMs">The timeout milliseconds.</param>
		/// <returns>
		/// Mapped value (if any).
		/// </returns>
		/// <exception cref="System.Exception">
		/// Mapping source not set.
		/// </exception>
		protected MFilesAPI.PropertyValue MapProperty(ObjVerEx sourceObj, string sourceProp, PropertyMapping mapping, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, int timeoutMs = 60)
		{
			if (sourceObj is null)
				throw new Exception("Mapping source not set.");

			// Get typed value based on source expression
			var typedVal = (sourceProp is not null
				? Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertFromNetType.ConvertTo
				(sourceProp, MFilesAPI.MFDataType.MFDatatypeText, sourceObj.Vault, true)
				: null)
				?? Fenleno.VAF.Helpers.Extensions.TypedValue.TypedValueCreate.CreateEmptyTypedValue(MFilesAPI.MFDataType.MFDatatypeText);

			return this.MapPropertyValue(mapping, timeoutMs, typedVal, propertyErrorHandlingBehaviour);
		}

		/// <summary>
		/// Map the property based on criteria.
		/// </summary>
		/// <param name="sourceObj">Source object version.</param>
		/// <param name="sourceProp">Source property definition.</param>
		/// <param name="mapping">The mapping.</param>
		/// <param name="propertyErrorHandlingBehaviour">Behaviour on error.</param>
		/// <param name="timeoutMs">The timeout milliseconds.</param>
		/// <returns>
		/// Mapped value (if any).
		/// </returns>
		/// <exception cref="System.Exception">
		/// Mapping source not set., or
		/// Invalid mapping source.
		/// </exception>
		protected MFilesAPI.PropertyValue MapProperty(ObjVerEx sourceObj, MFilesAPI.PropertyDef sourceProp, PropertyMapping mapping, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, int timeoutMs = 60)
		{
			if (sourceObj is null)
				throw new Exception("Mapping source not set.");
			if (sourceProp is null)
				throw new Exception("Invalid mapping source.");

			// Get typed value based on source property
			var typedVal = sourceObj.GetProperty(sourceProp.ID)?.TypedValue
				?? Fenleno.VAF.Helpers.Extensions.TypedValue.TypedValueCreate.CreateEmptyTypedValue(sourceProp.DataType);

			return this.MapPropertyValue(mapping, timeoutMs, typedVal, propertyErrorHandlingBehaviour);
		}

		/// <summary>
		/// Maps the property value.
		/// </summary>
		/// <param name="mapping">The mapping.</param>
		/// <param name="timeoutMs">The timeout milliseconds.</param>
		/// <param name="src">Source typed value.</param>
		/// <param name="propertyErrorHandlingBehaviour">The property error handling behaviour.</param>
		/// <returns>
		/// Mapped property value.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// Mapping source not set.
		/// or
		/// Mapping target not set.
		/// </exception>
		private MFilesAPI.PropertyValue MapPropertyValue(PropertyMapping mapping, int timeoutMs, MFilesAPI.TypedValue src, ErrorHandlingBehaviour propertyErrorHandlingBehaviour)
		{
			var targetProp = mapping.ResolvedTarget;
			var mfPropType = mapping.TargetPropertyType;

			if (src is null)
				throw new InvalidOperationException("Mapping source not set.");
			if (targetProp is null)
				throw new InvalidOperationException("Mapping target not set.");

			MFilesAPI.TypedValue destValue = new MFilesAPI.TypedValue();

			// Text and link-text targets are converted straight to the target data type and may
			// create value-list items or objects when CreateIfNotExists is set. Other types go
			// through the lookup builder below.
			if (mfPropType is MFilesPropertyType.Text
				|| mfPropType is MFilesPropertyType.LinkText)
			{
				destValue = Fenleno.VAF.Helpers.Extensions.TypedValue.TypedValueConvert.ConvertTo(
					src,
					targetProp.DataType,
					this.Vault,
					targetProp.ValueList,
					mapping.CreateIfNotExists,
					mapping.ResolvedNewObjectClass?.ID ?? -1,
					timeoutMs);
			}

			else
			{
				var stringValues = this.GetStringValues(src, mfPropType, mapping.MapValueListLookupBy, mapping.MapObjectLookupBy);

				var strName = mfPropType switch
				{
					MFilesPropertyType.Text or MFilesPropertyType.LinkText => "",
					MFilesPropertyType.ValueList => src.GetValueAsUnlocalizedText(),
					MFilesPropertyType.ObjectLookup => src.GetValueAsUnlocalizedText(),
					_ => ""
				};

				var createSettings = new CreateTypedValueObjectSettings
				{
					PropertyType = mfPropType.ToCommon(),

					ItemFormat = null,
					Culture = null,

					Items = stringValues?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()),
					ItemsSeparator = ";",
					
					VlResultType = mapping.MapValueListLookupBy.ToCommon(),
					ResultObjectTypeID = -1,
					
					OlResultType = mapping.MapObjectLookupBy.ToCommon(),

					NameItems = strName?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()),

					CreateIfNotExist = mapping.CreateIfNotExists,
					ResultObjClassID = mapping.ResolvedNewObjectClass?.ID ?? -1,

					ParentItem = -1,
					OwnerItem = -1,
					SearchTimeout = timeoutMs,
					PropertyErrorHandlingBehaviour = propertyErrorHandlingBehaviour
				};
				destValue = Fenleno.ExtensionKit.Common.TypedValueIntegrations.Integrations.CreateTypedValues(Vault, createSettings, targetProp);
			}

			// Both TypedValue and Value are set to the same instance.
			return new MFilesAPI.PropertyValue
			{
				TypedValue = destValue,
				Value = destValue,
				PropertyDef = targetProp.ID,
			};
		}

		/// <summary>
		/// Maps the property value from target
		/// </summary>
		/// <param name="source">Source object</param>
		/// <param name="target">Target object.</param>
		/// <param name="mapping">The mapping.</param>
		/// <param name="timeoutMs">The timeout milliseconds.</param>
		/// <param name="src">Source typed value.</param>
		/// <param name="propertyErrorHandlingBehaviour">The property error handling behaviour.</param>
		/// <returns>
		/// Mapped property value.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// Mapping source not set.
		/// or
		/// Mapping target not set.
		/// </exception>
		private MFilesAPI.PropertyValue MapPropertyValueFromTarget(ObjVerEx source, ObjVerEx target, ReadPropertyMapping mapping, int timeoutMs, MFilesAPI.TypedValue src, ErrorHandlingBehaviour propertyErrorHandlingBehaviour)
		{
			var targetProp = mapping.ResolvedTarget;
			var sourceMFPropertyType = mapping.SourcePropertyType;
			var sourceProp = mapping.ResolvedSource;

			if (src is null)
				throw new InvalidOperationException("Mapping source not set.");
			if (targetProp is null)
				throw new InvalidOperationException("Mapping target not set.");

			MFilesAPI.TypedValue destValue = new MFilesAPI.TypedValue();

			if (sourceMFPropertyType is MFilesPropertyType.Text
				|| sourceMFPropertyType is MFilesPropertyType.LinkText)
			{
				// Text conversion uses the source property's data type and value list and resolves
				// them in source.Vault, even though the value is read for the target side.
				destValue = Fenleno.VAF.Helpers.Extensions.TypedValue.TypedValueConvert.ConvertTo(
					src,
					sourceProp.DataType,
					source.Vault,
					sourceProp.ValueList,
					mapping.CreateIfNotExists,
					mapping.ResolvedNewObjectClass?.ID ?? -1,
					timeoutMs);
			}

			else
			{
				var stringValues = this.GetStringValues(src, sourceMFPropertyType, mapping.MapValueListLookupBy, mapping.MapObjectLookupBy);

				var strName = sourceMFPropertyType switch
				{
					MFilesPropertyType.Text or MFilesPropertyType.LinkText => "",
					MFilesPropertyType.ValueList => src.GetValueAsUnlocalizedText(),
					MFilesPropertyType.ObjectLookup => src.GetValueAsUnlocalizedText(),
					_ => ""
				};

				var createSettings = new CreateTypedValueObjectSettings
				{
					PropertyType = sourceMFPropertyType.ToCommon(),

					ItemFormat = null,
					Culture = null,

					Items = stringValues?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()),
					ItemsSeparator = ";",
					
					VlResultType = mapping.MapValueListLookupBy.ToCommon(),
					ResultObjectTypeID = -1,
					
					OlResultType = mapping.MapObjectLookupBy.ToCommon(),

					NameItems = strName?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()),

					CreateIfNotExist = mapping.CreateIfNotExists,
					ResultObjClassID = mapping.ResolvedNewObjectClass?.ID ?? -1,

					ParentItem = -1,
					OwnerItem = -1,
					SearchTimeout = timeoutMs,
					PropertyErrorHandlingBehaviour = propertyErrorHandlingBehaviour
				};
				// Values are built in the target object's vault but against sourceProp, not
				// mapping.ResolvedTarget. targetProp is only null-checked here, and the returned
				// PropertyDef is sourceProp.ID as well.
				destValue = Fenleno.ExtensionKit.Common.TypedValueIntegrations.Integrations.CreateTypedValues(target.Vault, createSettings, sourceProp);
			}

			return new MFilesAPI.PropertyValue
			{
				TypedValue = destValue,
				Value = destValue,
				PropertyDef = sourceProp.ID,
			};
		}

		/// <summary>
		/// Gets the string value(s) from source value based on type of it.
		/// </summary>
		/// <param name="src">Source typed value.</param>
		/// <param name="mfPropType">Type of the source value.</param>
		/// <param name="vlResType">The result type for value list lookups item(s).</param>
		/// <param name="objResType">The result type for object lookups item(s).</param>
		/// <returns>String representation of source typed value</returns>
		private string GetStringValues(MFilesAPI.TypedValue src, MFilesPropertyType mfPropType, ValueListLookupResultType vlResType, ObjectLookupResultType objResType)
		{
			// Types not listed here give an empty string, which splits into no items.
			string strValue = "";
			switch (mfPropType)
			{
				case MFilesPropertyType.Text:
				case MFilesPropertyType.LinkText:
					strValue = src.GetValueAsUnlocalizedText();
					break;

				case MFilesPropertyType.ValueList:
					strValue = this.GetStringValuesFromValueList(src, vlResType);
					break;

				case MFilesPropertyType.ObjectLookup:
					strValue = this.GetStringValuesFromObjectList(src, objResType);
					break;

				default:
					break;
			}
			return strValue;
		}

		private string GetStringValuesFromValueList(MFilesAPI.TypedValue src, ValueListLookupResultType vlResType)
		{
			// Name returns the display text directly. The other result types read each lookup and
			// join the chosen field with ";", for example items 12 and 15 give "12;15".
			if (vlResType == ValueListLookupResultType.Name)
				return src.GetValueAsUnlocalizedText();

			switch (vlResType)
			{
				case ValueListLookupResultType.ID:
					var lookups = src.GetValueAsLookups();
					// This ID is the internal item ID, not the display ID.
					var values = lookups?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.Item.ToString());

					// If the value has no lookups, values is null and string.Join receives a null
					// sequence.
					return string.Join(";", values?.Select(v => v is not null ? v.ToString() : null));

				case ValueListLookupResultType.DisplayID:

					var displayIdLookups = src.GetValueAsLookups();
					var displayIds = displayIdLookups?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.DisplayID.ToString());

					return string.Join(";", displayIds?.Select(v => v is not null ? v.ToString() : null));

				case ValueListLookupResultType.GUID:

					var guidLookups = src.GetValueAsLookups();
					var guids = guidLookups?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.ItemGUID.ToString());

					return string.Join(";", guids?.Select(v => v is not null ? v.ToString() : null));

				default:
					return "";
			}
		}

		private string GetStringValuesFromObjectList(MFilesAPI.TypedValue src, ObjectLookupResultType objResType)
		{
			if (objResType == ObjectLookupResultType.Name)
				return src.GetValueAsUnlocalizedText();

			switch (objResType)
			{
				case ObjectLookupResultType.ID:
					var lookups = src.GetValueAsLookups();
					var values = lookups?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.Item.ToString());

					// Unlike the value-list version, values is dereferenced without "?.", so a
					// null lookup collection throws here.
					return string.Join(";", values.Select(v => v is not null ? v.ToString() : null));

				case ObjectLookupResultType.DisplayID:

					var displayIdLookups = src.GetValueAsLookups();
					var displayIds = displayIdLookups?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.DisplayID.ToString());

					return string.Join(";", displayIds.Select(v => v is not null ? v.ToString() : null));

				// Object lookups have no GUID option, so any result type other than Name, ID or
				// DisplayID gives an empty string.
				default:
					return "";
			}
		}

		/// <summary>
		/// Get value for a particular property mapping based on source type and source definition.
		/// </summary>
		/// <param name="source">Source object version.</param>
		/// <param name="mapping">The mapping.</param>
		/// <returns>Source value.</returns>
		protected object GetSourceValue(ObjVerEx source, PropertyMapping mapping)
		{
			switch (mapping.SourceType)
			{
				case PropertyMappingSourceType.Property:
					return mapping.ResolvedSource;

				case PropertyMappingSourceType.Constant:
					return mapping.SourceConstant;

				case PropertyMappingSourceType.Expression:
					// Placeholders are expanded against the source object. The two flags are
					// passed as shown.
					return source.ExpandPlaceholderText(mapping.SourceExpression, true, false);

				default:
					// An unknown source type gives an empty string, so the mapping takes the text
					// path and produces an empty value rather than an error.
					return String.Empty;
			}
		}

		#endregion
	}
}
