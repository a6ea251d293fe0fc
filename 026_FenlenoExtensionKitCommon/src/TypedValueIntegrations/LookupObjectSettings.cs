using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
	// Settings holders and the mapping exception that Integrations.cs and SmartLookupHelper.cs use
	// (050/064 hold same-named copies in their own namespaces).

	/// <summary>
	/// Inputs for a lookup by item name; ResultObjectTypeID is the object type or value list searched.
	/// </summary>
	public class NameBasedLookupObjectSettings
	{
		public MFDataType DataType { get; set; }
		public IEnumerable<string> Values { get; set; }
		public int ResultObjectTypeID { get; set; }
		public int ResultObjClassID { get; set; }
		public bool CreateIfNotExist { get; set; }
		public int SearchTimeout { get; set; }
		public int OwnerItem { get; set; }
		public int ParentItem { get; set; }
	}

	/// <summary>
	/// Inputs for a lookup by a property of the result object; ResultObjProperty is matched against each value.
	/// </summary>
	public class PropertyBasedLookupObjectSettings
	{
		public MFDataType DataType { get; set; }
		public IEnumerable<string> Values { get; set; }
		public bool IsArrayOfItems { get; set; }
		public MFIdentifier ResultObjectType { get; set; }
		public MFIdentifier ResultObjClass { get; set; }
		public MFIdentifier ResultObjProperty { get; set; }
		public bool CreateIfNotExist { get; set; }
		public int SearchTimeout { get; set; }
		public int OwnerItem { get; set; }
		public int ParentItem { get; set; }
	}

	/// <summary>
	/// Inputs of Integrations.CreateTypedValues: flat IDs, and NameItems for the create-by-name fallback.
	/// </summary>
	public class CreateTypedValueObjectSettings
	{
		public MFilesPropertyType PropertyType { get; set; }
		public IEnumerable<string> Items { get; set; }
		public IEnumerable<string> NameItems { get; set; }
		public string ItemFormat { get; set; }
		public string Culture { get; set; }
		public string ItemsSeparator { get; set; }
		public ValueListLookupResultType VlResultType { get; set; }
		public ObjectLookupResultType OlResultType { get; set; }
		public int ResultObjectTypeID { get; set; }
		public int ResultObjClassID { get; set; }
		public bool CreateIfNotExist { get; set; }
		public int SearchTimeout { get; set; }
		public int OwnerItem { get; set; }
		public int ParentItem { get; set; }
		public ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get; set; }
	}

	/// <summary>
	/// A value could not be mapped to a property value (search failure, unknown property or data type).
	/// </summary>
	[Serializable()]
	public class PropertyValueMappingException : Exception
	{
		public PropertyValueMappingException() : base() { }
		public PropertyValueMappingException(string message) : base(message) { }
		public PropertyValueMappingException(string message, Exception innerException) : base(message, innerException) { }
		public PropertyValueMappingException(MFDataType dataType, Exception innerException)
			: base(string.Format("Error mapping a value of data type {0}.", dataType), innerException) { }
		protected PropertyValueMappingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
