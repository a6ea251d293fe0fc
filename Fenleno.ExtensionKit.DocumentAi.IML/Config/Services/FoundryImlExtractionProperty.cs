/*
 * Configures one field that a Foundry model extracts: its name and description for the prompt, and
 * how the returned text becomes an M-Files value. It inherits lookup settings from
 * LookupResultTypeBase but redeclares several of them with "new", giving them their own defaults,
 * visibility rules and smart lookup type. Because "new" hides rather than overrides, code that
 * reads an instance through a LookupResultTypeBase reference sees the base members, not these.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	[DataContract]
	[JsonConfEditor(NameMember = "QueryField")]
	public class FoundryImlExtractionProperty : LookupResultTypeBase
	{
		/// <summary>
		/// The only required member. NameMember titles each list entry by this value.
		/// </summary>
		[DataMember(Order = 0, Name = "QueryField")]
		[JsonConfEditor(Label = "Field name",
			IsRequired = true,
			HelpText = "The field name the model will extract (e.g. 'InvoiceNumber', 'VendorName', 'TotalAmount').\nSupports dot notation for nested values (e.g. 'BillingAddress.City') and array notation (e.g. 'LineItems[]').\nMap this field to an M-Files property in the IML Suggestions configuration (found under General settings).")]
		public string QueryField { get; set; }

		[DataMember(Order = 1, Name = "QueryFieldDescription")]
		[JsonConfEditor(Label = "Field description",
			IsRequired = false,
			HelpText = "Optional description to help the model understand what to extract.\nExample: 'The total amount due including VAT, as a numeric value.'")]
		public string QueryFieldDescription { get; set; }

		/// <summary>
		/// The ShowWhen rules below compare the sibling key "ResultType" with "ObjectLookup" and
		/// "ValueListLookup". Renaming this DataMember or those enum members would keep those
		/// fields hidden.
		/// </summary>
		[DataMember(Order = 3, Name = "ResultType")]
		[JsonConfEditor(Label = "Result M-Files property type",
				IsRequired = false,
				DefaultValue = MFilesPropertyType.SimpleValue,
				HelpText = "Specify how the extracted value is resolved to an M-Files property.\n'Simple' passes the raw extracted value as-is (name-based lookup resolution via IML Suggestions mapping).\n'Value list lookup' and 'Object lookup' enable explicit resolution by name, ID, GUID, or property.")]
		public new MFilesPropertyType ResultType { get; set; } = MFilesPropertyType.SimpleValue;

		/// <summary>
		/// Hidden unless ResultType is ObjectLookup. The help text treats an empty identifier as
		/// auto-detect.
		/// </summary>
		[DataMember(Order = 14, Name = "ResultObjectType")]
		[JsonConfEditor(Label = "Object type", IsRequired = false, Hidden = true,
			ShowWhen = ".parent._children{ .key == 'ResultType' && .value == 'ObjectLookup' }",
			HelpText = "Object type to resolve the lookup against. If not set, auto-detected from the mapped IML property.")]
		[MFObjType(Required = false, AllowEmpty = true)]
		public new MFIdentifier ResultObjectType { get; set; } = new MFIdentifier();

		/// <summary>
		/// Shown under the same rule as the object type.
		/// </summary>
		[DataMember(Order = 15, Name = "ResultObjectClass")]
		[JsonConfEditor(Label = "Object class", IsRequired = false, Hidden = true,
			ShowWhen = ".parent._children{ .key == 'ResultType' && .value == 'ObjectLookup' }",
			HelpText = "Restricts the object type search to this class. Leave empty to search across all classes.")]
		[MFClass(Required = false, AllowEmpty = true)]
		public new MFIdentifier ResultObjectClass { get; set; } = new MFIdentifier();

		/// <summary>
		/// Shown only when ResultType is ObjectLookup and the sibling key MapObjectLookupBy, which
		/// is not declared in this class, is ObjectProperty.
		/// </summary>
		[DataMember(Order = 16, Name = "ResultObjectProperty")]
		[JsonConfEditor(Label = "Object property", IsRequired = false, Hidden = true,
			ShowWhen = ".parent{ ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectProperty' }}",
			HelpText = "The property on the target object used to match the extracted value.")]
		[MFPropertyDef(Required = false, AllowEmpty = true)]
		public new MFIdentifier ResultObjectProperty { get; set; } = new MFIdentifier();

		/// <summary>
		/// The editor limits this to 1–90 seconds. It is shown for both lookup result types.
		/// </summary>
		[DataMember(Order = 17, Name = "SearchTimeout")]
		[JsonConfIntegerEditor(Label = "Search timeout (sec)", Hidden = true,
					ShowWhen = ".parent._children{ .key == 'ResultType' && (.value == 'ObjectLookup' || .value == 'ValueListLookup') }",
					DefaultValue = 60, 
					Min = 1, Max = 90,
					IsRequired = false,
					HelpText = "Maximum time in seconds for vault object or value list search. Default is 60.")]
		public new int SearchTimeout { get; set; } = 60;

		/// <summary>
		/// Visible only for value list lookups by item name, or object lookups by name or property.
		/// It uses the Foundry smart lookup type, whose conditions name other extracted fields as
		/// free text.
		/// </summary>
		[DataMember(Order = 20, Name = "SmartLookup")]
		[JsonConfEditor(Label = "Smart lookup", IsRequired = false, Hidden = true,
			HelpText = "When enabled, applies fuzzy matching to resolve the AI-extracted value to an existing vault lookup item when an exact match is not found.\nOnly applies when result type is a lookup resolved by name or by property.",
			ShowWhen = ".parent{(._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && ._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' }) || (._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && (.value == 'ObjectName' || .value == 'ObjectProperty') }) }")]
		public new FoundryImlSmartLookupConfig SmartLookup { get; set; } = new FoundryImlSmartLookupConfig();
	}
}
