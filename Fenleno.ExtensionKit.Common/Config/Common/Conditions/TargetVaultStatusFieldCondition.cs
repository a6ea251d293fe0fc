/*
 * Describes a status-field search condition on a target vault, built on the base status field
 * selection. The editor shows either an object-type operator and value or a plain operator and
 * integer text, depending on whether Field is 'Type'. Operator, MFDataType and Value choose the
 * matching pair from MFField. Both AddToSearchConditions overloads skip when no field is chosen or
 * the operator name can't be parsed. Otherwise they add a status condition and rethrow any
 * exception wrapped with the field name.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;
using System;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
	[DataContract]
	[JsonConfEditor(NameMember = "Field")]
	public class TargetVaultStatusFieldCondition : TargetVaultStatusField
	{
		/// <summary>
		/// Both operators default to equality and are stored as enum member names, matching the
		/// option values in the editor.
		/// </summary>
		private string _operator = MFConditionType.MFConditionTypeEqual.ToString();
		private string _objTypeOperator = MFConditionType.MFConditionTypeEqual.ToString();
		private TargetVaultStructureItem _objTypeValue;
		private string _simpleValue;

		/// <doc-ignore />
		[DataMember(Order = 2, Name = "SimpleValueOperator")]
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
				"	]" +
				"}",
			DefaultValue =  nameof( MFConditionType.MFConditionTypeEqual ),
			Label = "Operator",
			Hidden = false,
			HideWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
			HelpText = "Operator to apply in comparison of actual and expected property value"
		)]
		public string SimpleValueOperator
		{
			get { return this._operator; }
			set { this._operator = value; }
		}

		/// <doc-ignore />
		[DataMember(Order = 2, Name = "ObjTypeOperator")]
		[JsonConfEditor(
			TypeEditor = "options",
			Options =
				"{" +
				"	selectOptions:[" +
				"		{ label: \"=\", value:\"" + nameof( MFConditionType.MFConditionTypeEqual ) + "\" }," +
				"		{ label: \"!=\", value:\"" + nameof( MFConditionType.MFConditionTypeNotEqual ) + "\" }," +
				"	]" +
				"}",
			DefaultValue =  nameof( MFConditionType.MFConditionTypeEqual ),
			Label = "Operator",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
			HelpText = "Operator to apply in comparison of actual and expected property value"
		)]
		public string ObjTypeOperator
		{
			get { return this._objTypeOperator; }
			set { this._objTypeOperator = value; }
		}
		/// <doc-ignore />
		[DataMember(Order = 3, Name = "ObjectTypeValue")]
		[MFObjType(AllowEmpty = true, Required = false)]
		[JsonConfEditor(
			Label = "Value",
			IsRequired = false,
			HelpText = "Object type value.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'Field' && .value == 'Type' }"
		)]
		public TargetVaultStructureItem ObjTypeValue
		{
			get { return this._objTypeValue; }
			set { this._objTypeValue = value; }
		}
		/// <doc-ignore />
		[DataMember(Order = 3, Name = "SimpleValue")]
		[JsonConfIntegerEditor(TypeEditor = "placeholderText",
						IsRequired = false,
						Label = "Value",
						Hidden = false,
						HideWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
						HelpText = "Status field value.")]
		public string SimpleValue
		{
			get { return this._simpleValue; }
			set { this._simpleValue = value; }
		}

		///<doc-ignore />
		public object Value(Vault v, ObjVerEx obj = default(ObjVerEx))
		{
			// For the object type ID field, the configured object type is resolved in the vault
			// and its ID is returned, or a null int? when it is unset or not found. Every other
			// field yields the integer from GetSimpleValue, so SimpleValue "5" gives 5.
			switch (this.MFField)
			{
				case MFStatusType.MFStatusTypeObjectTypeID:
					if(ObjTypeValue == null)
						return default(int?);
					var objTypeResolved = ObjTypeValue.ResolveObjType(v);
					if(objTypeResolved == null)
						return default(int?);
					return objTypeResolved.ID;
				default:
					return GetSimpleValue(obj);
			}
		}
		/// <doc-ignore />
		[IgnoreDataMember]
		public string Operator
		{
		  get
		  {
			// The object-type operator only applies to the object type ID field; all other fields
			// use the simple operator.
			switch (this.MFField)
			{
				case MFStatusType.MFStatusTypeObjectTypeID:
					return ObjTypeOperator;
				default:
					return SimpleValueOperator;
			}
		  }
		}
		/// <doc-ignore />
		[IgnoreDataMember]
		public MFDataType MFDataType
		{
		  get
		  {
			switch (this.MFField)
			{
				case MFStatusType.MFStatusTypeObjectTypeID:
					// Object type conditions compare as lookups; every other status field compares
					// as an integer, matching the int from GetSimpleValue.
					return MFDataType.MFDatatypeLookup;
				default:
					return MFDataType.MFDatatypeInteger;
			}
		  }
		}
		/// <doc-ignore />
		[IgnoreDataMember]
		public MFConditionType? MFOperator
		{
		  get
		  {
				MFConditionType conditionType;
				// Unlike the property condition, an unparseable name gives null instead of
				// equality, which makes AddToSearchConditions skip the condition.
				if(Enum.TryParse(Operator, out conditionType)== false)
				{
					return default(MFConditionType?);
				}
				return conditionType;
		  }
		}

		///<doc-ignore />
		public override void AddToSearchConditions(SearchConditions conditions, Vault targetVault, ObjVerEx obj)
		{
			// MFField is null when no field is selected; both checks must come before the .Value
			// reads below.
			if(MFField == null || MFOperator == null)
				return;

			try
			{
				// A null collection is ignored silently. Value is resolved against obj.Vault.
				if (conditions != null)
					conditions.AddStatusCondition(MFField.Value, MFOperator.Value, MFDataType, Value(obj.Vault, obj));
			}
			catch (System.Exception e)
			{
				throw new System.Exception($"Error creating search {this.Field} condition referencing object {obj.TryGetObjVerString()}.", e);
			}
		}

		/// <doc-ignore />
		public void AddToSearchConditions(SearchConditions conditions, Vault vault)
		{
			if(MFField == null || MFOperator == null)
				return;

			try
			{
				// With no source object, the simple value is parsed as plain text without
				// placeholder expansion.
				if (conditions != null)
					conditions.AddStatusCondition(MFField.Value, MFOperator.Value, MFDataType, Value(vault));
			}
			catch (System.Exception e)
			{
				throw new System.Exception($"Error creating search {this.Field} condition.", e);
			}
		}

		/// <doc-ignore />
		public int GetSimpleValue(ObjVerEx obj = default(ObjVerEx))
		{
			if(obj != null)
			{
				// Placeholders in SimpleValue are expanded against the object before parsing, so
				// text that expands to "12" gives 12. Anything that isn't an integer after
				// expansion, including empty text, gives 0.
				if(int.TryParse(obj.ExpandPlaceholderText(this.SimpleValue, true, false), out var intValue))
					return intValue;
				return 0;
			} else
			{
				// Text such as "abc", or null, parses to 0, so a bad value searches for zero
				// rather than failing.
				if(int.TryParse(this.SimpleValue, out var intValue))
					return intValue;
				return 0;
			}
		}
	}
}
