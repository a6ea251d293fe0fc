/*
 * Provides the Foundry variant of smart lookup settings and its filter condition type.
 * FoundryImlSmartLookupConfig builds on the shared SmartLookupConfig and redeclares the object
 * type, class and filter list with "new", so the editor shows Foundry-specific help and the list
 * holds Foundry conditions. The condition class works like the Azure one for property and
 * operator, but names its source field as free text and adds a prompt description.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	[DataContract]
	public class FoundryImlSmartLookupConfig : SmartLookupConfig
	{
		[JsonConfEditor(Label = "Object type",
			HelpText = "Optional. The object type to search when this field maps to an Object Type lookup property in IML Suggestions configuration (found under General settings).\nIf not set, the object type is automatically detected from the mapped property definition.",
			IsRequired = false)]
		[MFObjType(Required = false, AllowEmpty = true)]
		[DataMember(Order = 10, Name = "ResultObjectType")]
		public new MFIdentifier ResultObjectType { get; set; } = new MFIdentifier();

		[JsonConfEditor(Label = "Object class",
			HelpText = "Optional. Restricts Object Type lookup candidates to objects of this class before fuzzy matching.\nLeave empty to search across all classes of the object type.",
			IsRequired = false)]
		[MFClass(Required = false, AllowEmpty = true)]
		[DataMember(Order = 11, Name = "ResultObjClass")]
		public new MFIdentifier ResultObjClass { get; set; } = new MFIdentifier();

		[JsonConfEditor(Label = "Filter conditions",
			ChildName = "Condition",
			HelpText = "Additional property conditions used to narrow Object Type lookup candidates before fuzzy matching.\nOnly objects matching all conditions are considered. Applies to Object Type lookups only.",
			IsRequired = false)]
		[DataMember(Order = 12, Name = "FilterConditions")]
		public new List<FoundryImlSmartLookupFilterCondition> FilterConditions { get; set; } = new List<FoundryImlSmartLookupFilterCondition>();
	}

	[DataContract]
	[JsonConfEditor(NameMember = "PropertyDef")]
	public class FoundryImlSmartLookupFilterCondition : IImlSmartLookupFilterCondition
	{
		[JsonConfEditor(Label = "Property", IsRequired = false)]
		[MFPropertyDef(Required = false, AllowEmpty = true)]
		[DataMember(Order = 0, Name = "PropertyDef")]
		public MFIdentifier PropertyDef { get; set; } =  new MFIdentifier();

		[JsonConfEditor(Label = "Operator", TypeEditor = "options", Options = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"},{label:\"Contains\", value:\"MFConditionTypeContains\"},{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}]}", DefaultValue = "MFConditionTypeEqual", IsRequired = false)]
		[DataMember(Order = 1, Name = "Operator")]
		public string OperatorDropdown {
			get;
			set;
		} = "MFConditionTypeEqual";

		/// <summary>
		/// Any null, empty or unknown string gives Equal, as in the Azure condition.
		/// </summary>
		[IgnoreDataMember]
		public MFConditionType Operator => Enum.TryParse<MFConditionType>(OperatorDropdown, out var operatorType) ? operatorType : MFConditionType.MFConditionTypeEqual;

		/// <summary>
		/// A free-text editor with no options, so the editor accepts any name, matching or not.
		/// </summary>
		[TextEditor(Label = "Response field name",
			HelpText = "Name of the field extracted by the AI whose value will be used as the filter value. Must match the Field name of another property configured in this extraction pipeline.",
			IsRequired = false)]
		[DataMember(Order = 2, Name = "ResponseFieldName")]
		public string ResponseFieldName { get; set; }

		/// <summary>
		/// Not part of IImlSmartLookupFilterCondition, so code that works only through that
		/// interface cannot read it.
		/// </summary>
		[TextEditor(Label = "Query field description",
			HelpText = "Additional description for the extraction prompt. Provides context to the AI model about what this field contains.",
			IsRequired = false)]
		[DataMember(Order = 3, Name = "QueryFieldDescription")]
		public string QueryFieldDescription { get; set; }
	}
}
