/*
 * Configures a status-field search condition whose operator and value depend on which status field
 * is chosen. For the object-type field, the editor shows only = and != and an object-type picker;
 * the code resolves the picker to an ID and compares it as a lookup. For every other field, the
 * full comparison list and an integer value are used, and the comparison is an integer one.
 * Operator, Value and MFDataType each switch on MFField in the same way, and both
 * AddToSearchConditions overloads combine them into a single status condition.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers;
using static Fenleno.VAF.Helpers.Extensions.MFUtilsExtensions;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
	[JsonConfEditor(NameMember = "Field")]
	[DataContract]
	public class VaultStatusFieldCondition : StatusField
	{
		#region Value

		/// <summary>
		/// Both operator fields and both value fields are always serialized, but only the pair that
		/// matches MFField is ever read.
		/// </summary>
		private VaultStructureItem _objectTypeValue;
		private string _simpleValueOperator = nameof(MFConditionType.MFConditionTypeEqual);
		private string _objTypeOperator = nameof(MFConditionType.MFConditionTypeEqual);

		[DataMember(Name = "SimpleValueOperator", Order = 2)]
		[JsonConfEditor(
			TypeEditor = "options",
			Options =
				"{" +
				"selectOptions:[" +
				"{label:\"=\", value:\"MFConditionTypeEqual\"}," +
				"{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
				"{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
				"{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
				"{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
				"{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"}," +
				"]" +
				"}",
			DefaultValue = nameof(MFConditionType.MFConditionTypeEqual),
			Label = "Operator",
			Hidden = false,
			HideWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
			HelpText = "Operator to apply in comparison of actual and expected property value"
		)]
		public string SimpleValueOperator
		{
			get { return _simpleValueOperator; }
			set { _simpleValueOperator = value; }
		}

		[DataMember(Name = "ObjTypeOperator", Order = 2)]
		[JsonConfEditor(
			TypeEditor = "options",
			Options =
				"{" +
				"selectOptions:[" +
				"{label:\"=\", value:\"MFConditionTypeEqual\"}," +
				"{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
				"]" +
				"}",
			DefaultValue = nameof(MFConditionType.MFConditionTypeEqual),
			Label = "Operator",
			Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
			HelpText = "Operator to apply in comparison of actual and expected property value"
		)]
		public string ObjTypeOperator
		{
			get { return _objTypeOperator; }
			set { _objTypeOperator = value; }
		}
		
		[DataMember(Name = "ObjectTypeValue", Order = 3)]
		[MFObjType(Required = false, AllowEmpty = true)]
		[JsonConfEditor(Label = "Value", IsRequired = false, HelpText = "Object type value.",
			Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Type' }")]
		public VaultStructureItem ObjTypeValue
		{
			get { return _objectTypeValue; }
			set { _objectTypeValue = value; }
		}

		private int _simpleValue;

		/// <summary>
		/// An int with no configured value stays 0, so a field left blank in the editor is compared
		/// against 0.
		/// </summary>
		[DataMember(Name = "SimpleValue", Order = 3)]
		[JsonConfIntegerEditor(Label = "Value", IsRequired = false, HelpText = "Status field value.",
			Hidden = false,
			HideWhen = ".parent._children{.key == 'Field' && .value == 'Type' }")]
		public int SimpleValue
		{
			get { return _simpleValue; }
			set { _simpleValue = value; }
		}

		public object Value(Vault v)
		{
			switch (MFField)
			{
				case MFStatusType.MFStatusTypeObjectTypeID:
				{
					// Evaluates to null when ObjTypeValue is unset or does not resolve, and that
					// null becomes the condition value.
					return ObjTypeValue?.ResolveObjType(v)?.ID;
				}
				default:
				{
					return SimpleValue;
				}
			}
		}

		#endregion

		#region Operator

		[IgnoreDataMember]
		public string Operator
		{
			get
			{
				switch (MFField)
				{
					case MFStatusType.MFStatusTypeObjectTypeID:
					{
						return ObjTypeOperator;
					}
					default:
					{
						return SimpleValueOperator;
					}
				}
			}
		}

		#endregion

		#region MFDataType

		[IgnoreDataMember]
		public MFDataType MFDataType
		{
			get
			{
				switch (MFField)
				{
					case MFStatusType.MFStatusTypeObjectTypeID:
					{
						return MFDataType.MFDatatypeLookup;
					}
					default:
					{
						return MFDataType.MFDatatypeInteger;
					}
				}
			}
		}

		/// <summary>
		/// Unlike VaultPropertyCondition, an unparsable operator name gives null here instead of
		/// falling back to equality, and both AddToSearchConditions methods then add nothing.
		/// </summary>
		[IgnoreDataMember]
		public MFConditionType? MFOperator
			=> Enum.TryParse(Operator, out MFConditionType mfOperator) ? (MFConditionType?) mfOperator : null;
		#endregion

		public override void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
		{
			// Both guards return silently, so an unset field or an unknown operator drops the
			// condition instead of failing; a null conditions collection likewise adds nothing.
			if (MFField == null || MFOperator == null)
				return;

			try
			{
				if (conditions != null)
					conditions.AddStatusCondition(MFField.Value, MFOperator.Value, MFDataType, Value(obj.Vault));
			}
			catch (Exception ex)
			{
				// Failures from Value, such as resolving the object type, are rethrown with the
				// field name and the object in the message.
				throw new Exception(
					$"Error creating search {Field} condition referencing object {obj.TryGetObjVerString()}.", ex);
			}
		}

		/// <summary>
		/// Works the same as the override, but resolves the object-type value against the given
		/// vault, for searches built without a source object.
		/// </summary>
		public void AddToSearchConditions(SearchConditions conditions, Vault vault)
		{
			if (MFField == null || MFOperator == null)
				return;

			try
			{
				if (conditions != null)
					conditions.AddStatusCondition(MFField.Value, MFOperator.Value, MFDataType, Value(vault));
			}
			catch (Exception ex)
			{
				throw new Exception(
					$"Error creating search {Field} condition.", ex);
			}
		}
	}
}
