/*
 * Declares a partial settings class made of auto-properties with no initializers or checks, so
 * each one keeps the value assigned to it or its type's default.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFilesAPI;
using MFiles.VAF.Extensions;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
	public partial class TypedValueObjectSettings
	{
		/// <summary>
		/// Stays null until assigned, since nothing initializes it.
		/// </summary>
		public IEnumerable<string> Items {get; set;}
		public string ItemFormat {get; set;}
		public string Culture {get; set;}
		public MFilesPropertyType ResultType {get; set;}
		public ValueListLookupResultType VlResultType { get; set;}
		public ObjectLookupResultTypeExt OlResultType {get; set;}
		public MFIdentifier ResultObjectType {get; set;}
		public MFIdentifier ResultObjClass {get; set;}
		public MFIdentifier ResultObjProperty {get; set;}
		/// <summary>
		/// Like the other bool flags here, defaults to false when unset.
		/// </summary>
		public bool CreateIfNotExist {get; set;}
		public int SearchTimeout {get; set;}
		public string ItemsSeparator {get; set;}
		public int OwnerItem {get; set;}
		public int ParentItem {get; set;}
		public bool ThrowIfAnyItemNotFound {get; set;}
		public bool IsArrayOfItems {get; set;}

	}
}
