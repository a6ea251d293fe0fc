/*
 * Plain mutable property bag with no logic of its own; Integrations.CreateTypedValues reads it and
 * picks the simple, object-lookup or value-list path from PropertyType.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
	// The settings holder that Integrations.CreateTypedValues takes.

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
		/// <summary>
		/// A value of -1 is replaced with the property's value list ID when the property is based
		/// on a value list, and that change is written back into this object.
		/// </summary>
		public int ResultObjectTypeID { get; set; }
		public int ResultObjClassID { get; set; }
		public bool CreateIfNotExist { get; set; }
		public int SearchTimeout { get; set; }
		public int OwnerItem { get; set; }
		public int ParentItem { get; set; }
		/// <summary>
		/// The name fallback runs only when this is ApplicationErrorLogger and CreateIfNotExist is
		/// true; otherwise a failed ID lookup is rethrown.
		/// </summary>
		public ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get; set; }
	}
}
