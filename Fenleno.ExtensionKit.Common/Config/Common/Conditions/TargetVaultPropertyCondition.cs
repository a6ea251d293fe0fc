/*
 * Describes one configurable property condition and turns it into an M-Files property search
 * condition on a target vault. The property reference, operator name and expected value are set in
 * the configuration editor and serialized by data contract, and Operator parses the stored name
 * into MFConditionType. Both AddToSearchConditions overloads resolve the property in the target
 * vault and add nothing when it can't be resolved. The first overload evaluates Value as a dynamic
 * expression against a source object, and the second converts Value as literal text to the
 * property's data type. Any exception is rethrown wrapped with the property in its message.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Microsoft.CSharp.RuntimeBinder;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
	[DataContract]
	public class TargetVaultPropertyCondition
	{
		/// <summary>
		/// Stored as the enum member name so it matches the option values offered in the editor;
		/// defaults to equality.
		/// </summary>
		private string _operatorDropdown = MFConditionType.MFConditionTypeEqual.ToString();

		private TargetVaultStructureItem _property;

		private string _value;

		[MFPropertyDef]
		[DataMember(Order = 1, Name = "Property")]
		public TargetVaultStructureItem Property
		{
			get
			{
				return this._property;
			}
			set
			{
				this._property = value;
			}
		}

		///<doc-ignore />
		[DataMember(Order = 2, Name = "Operator")]
		[JsonConfEditor(
			TypeEditor = "options",
			Options =
				"{" +
				"	selectOptions:[" +
				"		{ label: \"=\", value:\"" + nameof( MFConditionType.MFConditionTypeEqual ) + "\" }," +
				"		{ label: \"!=\", value:\"" + nameof( MFConditionType.MFConditionTypeNotEqual ) + "\" }," +
				"		{ label: \">\", value:\"" + nameof( MFConditionType.MFConditionTypeGreaterThan ) + "\" }," +
				"		{ label: \"<\", value:\"" + nameof( MFConditionType.MFConditionTypeLessThan ) + "\" }," +
				"		{ label: \">=\", value:\"" + nameof( MFConditionType.MFConditionTypeGreaterThanOrEqual ) + "\" }," +
				"		{ label: \"<=\", value:\"" + nameof( MFConditionType.MFConditionTypeLessThanOrEqual ) + "\" }," +
				"		{ label: \"Contains\", value:\"" + nameof( MFConditionType.MFConditionTypeContains ) + "\" }," +
				"		{ label: \"Does not contain\", value:\"" + nameof( MFConditionType.MFConditionTypeDoesNotContain ) + "\" }," +
				"		{ label: \"Starts with\", value:\"" + nameof( MFConditionType.MFConditionTypeStartsWith ) + "\" }," +
				"		{ label: \"Does not start with\", value:\"" + nameof( MFConditionType.MFConditionTypeDoesNotStartWith ) + "\" }" +
				"	]" +
				"}",
			DefaultValue =  nameof( MFConditionType.MFConditionTypeEqual ),
			HelpText = "Operator to apply in comparison of actual and expected property value"
		)]
		public string OperatorDropdown
		{
			get { return this._operatorDropdown; }
				set { this._operatorDropdown = value; }
		}

		[IgnoreDataMember]
		public MFConditionType Operator
		{
		  get
		  {
				MFConditionType conditionType;

			  // Falls back to equality when the stored text isn't an enum member name, so an empty
			  // or mistyped value such as "Equals" yields MFConditionTypeEqual rather than an
			  // error.
			  return Enum.TryParse(OperatorDropdown, out conditionType)
						 ? conditionType
						 : MFConditionType.MFConditionTypeEqual;
		  }
		  
		}


		[DataMember(Order = 3, Name = "Value")]
		[JsonConfEditor(TypeEditor = "placeholderText", 
						IsRequired = true, 
						HelpText = "Expected property value. Can be static value, or dynamic expression.")]
		public string Value
		{
		  get { return this._value; }
			set { this._value = value; }
		}

		///<doc-ignore />
		public void AddToSearchConditions(SearchConditions conditions, Vault targetVault, ObjVerEx sourceObj)
		{
			try
			{
				// Resolution gives null when the configured item doesn't exist in the target
				// vault; the condition is then left out instead of failing the whole search.
				var property = Property?.ResolveProperty(targetVault);
				if (Property == null || property == null)
					return;
				// The value comes from the virtual CreateDynamicTypedValueFromSource, which
				// resolves the property again and can be overridden by derived classes.
				conditions.AddPropertyCondition(
							property.ID,
							Operator,
							CreateDynamicTypedValueFromSource(targetVault, sourceObj));
			}
			catch (System.Exception e)
			{
				// The original exception is kept as the inner exception, and the message adds the
				// property and the source object version.
				throw new System.Exception(string.Format("Error creating vault search condition for property {0} referencing object {1}.", this.Property, sourceObj.TryGetObjVerString()), e);
			}
		}

		///<doc-ignore />
		public void AddToSearchConditions(SearchConditions conditions, Vault targetVault, int searchTimeout)
		{
			try
			{
				var property = this.Property?.ResolveProperty(targetVault);
				if (this.Property == null || property == null)
					return;
				// With no source object, Value is treated as literal text and converted using the
				// given search timeout.
				MFilesAPI.TypedValue typedValue = CreateStaticTypedValueFromSource(targetVault, searchTimeout);
				conditions.AddPropertyCondition(
							property.ID,
							this.Operator,
							typedValue);
			}
			catch (System.Exception e)
			{
				throw new System.Exception($"Error creating search {this.Property} condition.", e);
			}
		}

		/// <summary>
		///     Creates the typed value for the specified source.
		/// </summary>
		/// <param name="targetVault">The target vault.</param>
		/// <param name="sourceObject">The source object.</param>
		protected virtual MFilesAPI.TypedValue CreateDynamicTypedValueFromSource(
			Vault targetVault,
			ObjVerEx sourceObject)
		{
			var property = this.Property?.ResolveProperty(targetVault);
			// Unlike the AddToSearchConditions callers, a missing property throws here, because a
			// typed value can't be built without the property's data type.
			if (this.Property == null || property == null)
				throw new Exception($"Unrecognized property: {this.Property}.");
			var result = new MFilesAPI.TypedValue();
			// Empty or whitespace Value, or no source object, gives a NULL of the property's data
			// type, so the condition compares against an empty value.
			if (string.IsNullOrWhiteSpace(Value) || sourceObject == null)
			{
				result.SetValueToNULL(property.DataType);
				return result;
			}
			// -1 means no object type; it is kept for plain properties and when no matching list
			// is found.
			var propObjType = -1;
			if (property.ValueList >= 0)
			{
				var propItems = targetVault.ValueListOperations.GetValueList(property.ValueList);
				var objTypes = sourceObject.Vault.ValueListOperations.GetValueLists();
				// Matching is by singular name rather than ID, because the list comes from the
				// target vault while the candidates come from the source object's vault; no match
				// leaves -1.
				propObjType = objTypes?.Cast<MFilesAPI.ObjType>().FirstOrDefault(vl => (vl?.NameSingular) == (propItems?.NameSingular))?.ID ?? -1;
			}
			result = TypedValueCreate.CreateDynamicTypedValue(sourceObject, Value, property.DataType, propObjType, true);
			return result;
		}

		/// <summary>
		/// Creates the typed value for the specified source.
		/// </summary>
		/// <param name="targetVault">The target vault.</param>
		/// <param name="searchTimeout">The search timeout.</param>
		protected virtual MFilesAPI.TypedValue CreateStaticTypedValueFromSource(
			Vault targetVault,
			int searchTimeout)
		{
			var property = this.Property?.ResolveProperty(targetVault);
			if (this.Property == null || property == null)
			{
				throw new Exception($"Unrecognized property: {this.Property}.");
			}
			var result = new MFilesAPI.TypedValue();
			// Blank text gives a NULL of the property's data type instead of being passed to the
			// converter.
			if (string.IsNullOrWhiteSpace(this.Value))
			{
				result.SetValueToNULL(property.DataType);
				return result;
			}
			// The text is converted to the property's data type. For lookups the value list ID is
			// passed so the text can be matched to list items, and ';' is given as the multi-value
			// separator.
			result = ConvertFromNetType.ConvertTo(
						 this.Value,	//Input
						 property.DataType, //Expected datatype
						 targetVault, //Vault
						 true, //supports valuelist
						 property.ValueList, //value list id
						 -1, //class id
						 false, //calculate
						 searchTimeout, //searchtimeout
						 -1, //x-position
						 -1, //y-position
						 ";", //multi-value joiner
						 null,
						 false);
			return result;
		}
	}
}
