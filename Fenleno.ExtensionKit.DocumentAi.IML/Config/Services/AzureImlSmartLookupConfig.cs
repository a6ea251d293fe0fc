/*
 * Defines the stored settings for smart lookup on Azure Document Intelligence terms: whether fuzzy
 * matching is on, which extracted term it applies to, its acceptance threshold and time limit, and
 * an optional object type, class and list of property conditions that narrow the candidate
 * objects. Each condition takes its filter value from another extracted term, chosen from the same
 * AzureImlTermOptions dropdown as the main term. The DataMember names and orders define the stored
 * shape, so renaming them breaks existing configurations.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	/// <summary>
	/// One narrowing condition: the property to test, how to compare it, and which extracted term
	/// supplies the value. NameMember titles each list entry in the editor by its property.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = "PropertyDef")]
	public class AzureImlSmartLookupFilterCondition : IImlSmartLookupFilterCondition
	{
		/// <summary>
		/// AllowEmpty lets a condition be saved with no property chosen. The initializer gives an
		/// empty identifier rather than null for objects built in code.
		/// </summary>
		[JsonConfEditor(Label = "Property", IsRequired = false)]
		[MFPropertyDef(Required = false, AllowEmpty = true)]
		[DataMember(Order = 0, Name = "PropertyDef")]
		public MFIdentifier PropertyDef { get; set; } = new MFIdentifier();

		/// <summary>
		/// Each option value is an MFConditionType member name stored as text, because Operator
		/// parses it back into the enum by name.
		/// </summary>
		[JsonConfEditor(Label = "Operator", TypeEditor = "options", Options = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"},{label:\"Contains\", value:\"MFConditionTypeContains\"},{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}]}", DefaultValue = "MFConditionTypeEqual", IsRequired = false)]
		[DataMember(Order = 1, Name = "Operator")]
		public string OperatorDropdown { get; set; } =  "MFConditionTypeEqual";
		/// <summary>
		/// Enum.TryParse is case-sensitive here, so a null, empty or misspelled value such as
		/// "mfconditiontypeequal" falls back to Equal instead of throwing. IgnoreDataMember keeps
		/// this derived value out of stored JSON.
		/// </summary>
		[IgnoreDataMember]
		public MFConditionType Operator => Enum.TryParse<MFConditionType>(OperatorDropdown, out var operatorType) ? operatorType : MFConditionType.MFConditionTypeEqual;
		/// <summary>
		/// Stores the full label built by AzureImlTermOptions, for example
		/// "[AzureDocumentIntelligenceService modelA] Total", not the bare term name.
		/// </summary>
		[JsonConfEditor(Label = "Response term",
						TypeEditor = "options",
						HelpText = "The extracted term whose value will be used as the filter value.",
						IsRequired = false)]
		[ValueOptionsAttributesExt(typeof(AzureImlTermOptions), new string[] { "AzureDocumentIntelligenceService" })]
		[DataMember(Order = 2, Name = "ResponseFieldName")]
		public string ResponseFieldName { get; set; }
	}

	/// <summary>
	/// NameMember makes the selected Term the entry's title in the editor list.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = "Term")]
	public class AzureImlSmartLookupConfig
	{
		/// <summary>
		/// Defaults to false, so a newly added entry has no effect until it is switched on.
		/// </summary>
		[JsonConfEditor(Label = "Enable smart lookup",
						HelpText = "When enabled, applies fuzzy matching to resolve the AI-extracted value to an existing vault lookup item when an exact match is not found.",
						DefaultValue = false,
						IsRequired = false)]
		[DataMember(Order = 1, Name = "Enabled")]
		public bool Enabled { get; set; }

		[JsonConfEditor(Label = "Term",
						TypeEditor = "options",
						HelpText = "The extracted term this smart lookup applies to.\nSelect the term that maps to a Value List or Object Type lookup property in IML Suggestions configuration.\nSmart lookup has no effect on text, numeric, date, or other non-lookup property types.",
						IsRequired = false)]
		[ValueOptionsAttributesExt(typeof(AzureImlTermOptions), new string[] { "AzureDocumentIntelligenceService" })]
		[DataMember(Order = 2, Name = "Term")]
		public string Term { get; set; }

		/// <summary>
		/// Min and Max bound what the editor accepts. The initializer matches the editor default of
		/// 0.8 for objects created in code.
		/// </summary>
		[JsonConfFloatEditor(Label = "Match threshold",
						HelpText = "Minimum confidence required to accept a fuzzy match. Values below this threshold are discarded.",
						Min = 0.0, Max = 1.0,
						DefaultValue = 0.8,
						IsRequired = false)]
		[DataMember(Order = 3, Name = "Threshold")]
		public double Threshold { get; set; } = 0.8;

		/// <summary>
		/// Only a lower bound of 1 is set, with no upper bound.
		/// </summary>
		[JsonConfIntegerEditor(Label = "Fuzzy match timeout (sec)",
						HelpText = "Maximum time in seconds allowed for the fuzzy matching loop. Default is 60.",
						Min = 1,
						DefaultValue = 60,
						IsRequired = false)]
		[DataMember(Order = 4, Name = "FuzzyTimeoutSeconds")]
		public int FuzzyTimeoutSeconds { get; set; } = 60;

		/// <summary>
		/// An empty identifier, the initial value, is the case the help text describes as
		/// auto-detecting from the mapped property.
		/// </summary>
		[JsonConfEditor(Label = "Object type",
						HelpText = "Optional. The object type to search when this term maps to an Object Type lookup property.\nIf not set, the object type is automatically detected from the mapped property definition.",
						IsRequired = false)]
		[MFObjType(Required = false, AllowEmpty = true)]
		[DataMember(Order = 10, Name = "ResultObjectType")]
		public MFIdentifier ResultObjectType { get; set; } = new MFIdentifier();

		[JsonConfEditor(Label = "Object class",
						HelpText = "Optional. Restricts Object Type lookup candidates to objects of this class before fuzzy matching.\nLeave empty to search across all classes of the object type.",
						IsRequired = false)]
		[MFClass(Required = false, AllowEmpty = true)]
		[DataMember(Order = 11, Name = "ResultObjClass")]
		public MFIdentifier ResultObjClass { get; set; } = new MFIdentifier();

		/// <summary>
		/// Starts as an empty list rather than null.
		/// </summary>
		[JsonConfEditor(Label = "Filter conditions",
						ChildName = "Condition",
						HelpText = "Additional property conditions used to narrow Object Type lookup candidates before fuzzy matching.\nOnly objects matching all conditions are considered. Applies to Object Type lookups only.",
						IsRequired = false)]
		[DataMember(Order = 12, Name = "FilterConditions")]
		public List<AzureImlSmartLookupFilterCondition> FilterConditions { get; set; } = new List<AzureImlSmartLookupFilterCondition>();
	}
}
